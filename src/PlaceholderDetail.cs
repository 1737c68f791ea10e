using System;
using Aspose.Slides;

namespace ZENMEREX.XSight.Converters
{
    /// <summary>
    /// Store detail of placeholder being processed.
    /// Sometimes when reading files, we need store placeholder detail for 
    /// next process of reading objects besides placeholders. This class is 
    /// for storing detail about the placeholder such as whether the layout
    /// is reset and what slide number in which the holder is processed.
    /// </summary>
    public class PlaceholderDetail
    {
        /// <summary>
        /// Defaults to false, so a new detail reports the layout as not reset until a caller sets
        /// it.
        /// </summary>
        private bool myHaveResetLayout;
        private int  mySlideNumber;
        /// <summary>
        /// Left at the enum's default value until assigned, so a fresh detail already reports a
        /// placeholder kind.
        /// </summary>
        private PlaceholderType myPlaceholderType;

        public PlaceholderDetail()
        {
            // -1 marks a detail whose slide number has not been set yet, since slide numbers from
            // the reader are never negative; callers can test for it before trusting the value.
            mySlideNumber = -1;
        }

        /// <summary>
        /// Whether this placeholders repositioned
        /// </summary>
        public bool HaveResetLayout
        {
            get
            {
                return myHaveResetLayout;
            }
            set
            {
                myHaveResetLayout = value;
            }
        }

 		/// <summary>
		/// Slide number
		/// </summary>
        public int SlideNumber
        {
            get
            {
                return mySlideNumber;
            }
            set
            {
                mySlideNumber = value;
            }
        }

        /// <summary>
        /// Type of the placeholder
        /// </summary>
        [CLSCompliant (false)]
        public PlaceholderType HolderType
        {
            get
            {
                return myPlaceholderType;
            }
            set
            {
                myPlaceholderType = value;
            }
        }
    }
}
