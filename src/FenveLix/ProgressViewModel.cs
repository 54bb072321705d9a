/*
 * Mirrors a FlashProgress snapshot as bindable properties for a progress display. Update copies
 * the caption, extra text, total and current count, then decides whether an indicator is shown.
 * Each private setter notifies only on a real change, and it also notifies the computed
 * IsIndeterminate and HaveProgressCounter that depend on it.
 */
namespace FenveLix
{
    #region using directives

    using FlasherLib;
    using System;

    #endregion

    public class ProgressViewModel : ViewModelBase
    {
        private string caption;

        public string Caption
        {
            get
            {
                return caption;
            }
            private set
            {
                if (value != caption)
                {
                    caption = value;
                    NotifyPropertyChanged("Caption");
                }
            }
        }

        private string additionalInfo;

        public string AdditionalInfo
        {
            get
            {
                return additionalInfo;
            }
            private set
            {
                if (value != additionalInfo)
                {
                    additionalInfo = value;
                    NotifyPropertyChanged("AdditionalInfo");
                }
            }
        }

        private bool needProgressIndicator;

        public bool NeedProgressIndicator
        {
            get
            {
                return needProgressIndicator;
            }
            private set
            {
                if (value != needProgressIndicator)
                {
                    needProgressIndicator = value;
                    NotifyPropertyChanged("NeedProgressIndicator");
                    NotifyPropertyChanged("IsIndeterminate");
                }
            }
        }

        public bool HaveProgressCounter
        {
            get
            {
                // Same test as IsIndeterminate, inverted: a counter exists only when a total is
                // known.
                return Total > 0;
            }
        }

        private int total;

        public int Total
        {
            get
            {
                return total;
            }
            private set
            {
                if (value != total)
                {
                    total = value;
                    NotifyPropertyChanged("Total");
                    NotifyPropertyChanged("IsIndeterminate");
                    NotifyPropertyChanged("HaveProgressCounter");
                }
            }
        }

        private int current;

        public int Current
        {
            get
            {
                return current;
            }
            private set
            {
                if (value != current)
                {
                    current = value;
                    NotifyPropertyChanged("Current");
                }
            }
        }

        public bool IsIndeterminate
        {
            get
            {
                // A Total of 0 marks progress with no known end, as set up by the two-argument
                // FlashProgress constructor.
                return Total == 0;
            }
        }

        public void Update(FlashProgress progress)
        {
            // A null snapshot leaves every property as it is.
            if (progress != null)
            {
                Caption = progress.OperationInfo;
                AdditionalInfo = progress.AdditionalInfo;
                Total = progress.Total;
                Current = progress.Current;

                // An indicator is shown for counted progress or for a caption ending in "...";
                // Total 0 with caption "Reading" shows none, while "Reading..." shows an
                // indeterminate one.
                NeedProgressIndicator = Total > 0 || Caption.EndsWith("...");
            }
        }
    }
}
