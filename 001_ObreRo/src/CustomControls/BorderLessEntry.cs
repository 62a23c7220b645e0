/*
 * Entry subclass that adds nothing; it only calls the base constructor.
 */
using Xamarin.Forms;

namespace ObreRo.CustomControls
{
    public class BorderLessEntry : Entry
    {
        public BorderLessEntry() : base() { }
    }
}
