/*
 * Stores doubles in a ListEx, built empty or with a capacity passed straight to the base
 * constructor.
 */
namespace WelvaZo.Core
{
    public class ValListDouble : ListEx<double>
    {
        public ValListDouble()
            : base()
        {
        }

        public ValListDouble(int aCapacity)
            : base(aCapacity)
        {
        }
    }
}
