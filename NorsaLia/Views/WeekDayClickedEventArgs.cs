/*
 * Event data for a clicked week day: the button that was pressed and the date it represents.
 */
using System;
using Xamarin.Forms;

using NorsaLia.Helpers;
using NorsaLia.Models;
using NorsaLia.Resources;

namespace NorsaLia.Views
{
    #region Event classes
    public class WeekDayClickedEventArgs : EventArgs
    {
        public Button Button { get; set; }
        public DateTime Date { get; set; }
    }
    #endregion
}
