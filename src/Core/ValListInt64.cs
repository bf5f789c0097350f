/*
 * Stores 64-bit integers in a ListEx, built empty or with a capacity passed to the base
 * constructor.
 */
namespace WelvaZo.Core
{
    public class ValListInt64 : ListEx<long>
    {
        public ValListInt64()
            : base()
        {
        }

        public ValListInt64(int aCapacity)
            : base(aCapacity)
        {
        }
    }
}
