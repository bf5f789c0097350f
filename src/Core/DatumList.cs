/*
 * Gives a ListEx of Datum its own type, passing an optional capacity through to the base.
 */
namespace WelvaZo.Core {
  public class DatumList : ListEx<Datum> {
    public DatumList()
      : base() {
    }

    public DatumList(int aCapacity)
      : base(aCapacity) {
    }
  }
}
