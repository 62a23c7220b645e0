/*
 * Wraps one Shift so that a row of the shift list can bind to it.
 */
using ObreRo.Model.Ralmenia.response;
using Prism.Mvvm;

namespace ObreRo.ViewModels
{
    public class ShiftListViewModel : BindableBase
    {
        public Shift Shift { get; set; }

        public ShiftListViewModel()
        {

        }
    }
}
