/*
 * Gives a ListEx of ProjSys its own type, passing an optional capacity through to the base.
 */
namespace WelvaZo.Core {
  public class ProjSysList : ListEx<ProjSys> {
    public ProjSysList()
      : base() {
    }

    public ProjSysList(int aCapacity)
      : base(aCapacity) {
    }
  }
}
