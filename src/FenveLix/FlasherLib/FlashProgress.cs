namespace FenveLix.FlasherLib
{
    #region using directives


    #endregion

    /// <summary>
    /// Represents the progress state during a time consuming operation like flashing or PIM communication.
    /// </summary>
    public class FlashProgress
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of this class, representing an indetermined progress. 
        /// </summary>
        /// <param name="operationInfo">A text describing the operation in progress.</param>
        /// <param name="additionalInfo">Additional information.</param>
        public FlashProgress(
            string operationInfo,
            string additionalInfo)
            : this(operationInfo, additionalInfo, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of this class, representing a fully determined progress. 
        /// </summary>
        /// <param name="operationInfo">A text describing the operation in progress.</param>
        /// <param name="additionalInfo">Addional information.</param>
        /// <param name="total">The number that represents 100% progress.</param>
        public FlashProgress(
             string operationInfo,
             string additionalInfo,
             int total)
        {
            // Current always starts at zero, so a new instance never reports any progress made.
            this.OperationInfo = operationInfo;
            this.AdditionalInfo = additionalInfo;
            this.Total = total;
            this.Current = 0;
        }

        #endregion

        #region props

        /// <summary>
        /// Gets the description about the operation in progress.
        /// </summary>
        public string OperationInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the addition informations about the operation in progress.
        /// </summary>
        public string AdditionalInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the number that represents 100%. 
        /// A value of 0 means an indetermined progress.
        /// </summary>
        public int Total
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current progress state out of <see cref="Total"/>.
        /// </summary>
        public int Current
        {
            get;
            private set;
        }

        #endregion

        #region operations

        /// <summary>
        /// Updates the <see cref="Current"/> progress state.
        /// </summary>
        /// <param name="current">The new progress.</param>       
        public void Update(int current)
        {
            // Values above Total are ignored rather than clamped, and when Total is zero only
            // values of zero or less are taken. Negative values are accepted.
            if (current <= this.Total)
                this.Current = current;
        }

        #endregion
    }
}
