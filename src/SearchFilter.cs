using System;

namespace Plotter
{
    /// <summary>
    /// search conditions that DbLib.Filter applies
    /// </summary>
    public class SearchFilter
    {
        /// <summary>
        /// show every row
        /// </summary>
        public bool _IsAll = true;
        /// <summary>
        /// filter by date and time; otherwise by value
        /// </summary>
        public bool _IsDateTime = false;
        /// <summary>
        /// use the lower bound _FromDateTime
        /// </summary>
        public bool _IsFrom = false;
        /// <summary>
        /// use the upper bound _ToDateTime
        /// </summary>
        public bool _IsTo = false;
        /// <summary>
        /// lower bound
        /// </summary>
        public DateTime _FromDateTime;
        /// <summary>
        /// upper bound
        /// </summary>
        public DateTime _ToDateTime;
        /// <summary>
        /// whole day, when neither bound is used
        /// </summary>
        public DateTime _Date;
        /// <summary>
        /// value threshold over the enabled channels
        /// </summary>
        public double _Value;
    }
}
