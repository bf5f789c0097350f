/*
 * Gives a ListEx of Unit its own type, passing an optional capacity through to the base.
 */
namespace WelvaZo.Core {
  public class UnitList : ListEx<Unit> {
    public UnitList()
      : base() {
    }

    public UnitList(int aCapacity)
      : base(aCapacity) {
    }
  }
}
