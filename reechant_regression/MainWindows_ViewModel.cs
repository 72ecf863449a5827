/*
 * Holds three bitmaps that the window binds to as images, and raises PropertyChanged each time one
 * is replaced so that the bound view picks up the new object. Each bitmap starts as a 200 by 400
 * bitmap from BitmapFactory, so the bindings have an image before any drawing. Only reassigning a
 * property notifies; drawing into the current bitmap in place raises no PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Resources;


namespace reechant_regression
{
    public class MainWindows_ViewModel : INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// This bitmap is what the bound image shows until the first calculation or decoding
        /// assigns a new one.
        /// </summary>
        WriteableBitmap _writeableBmp1 = BitmapFactory.New(200, 400);
        public WriteableBitmap WriteableBmp1
        {
            get
            {
                return _writeableBmp1;
            }
            set
            {
                // The event fires even when the same bitmap is assigned again, because there is no
                // equality check.
                _writeableBmp1 = value;
                //*new propertyschanged event so that collections update us
                OnPropertyChanged("WriteableBmp1");

            }
        }
        
        WriteableBitmap _writeableBmp2 = BitmapFactory.New(200, 400);
        public WriteableBitmap WriteableBmp2
        {
            get
            {
                return _writeableBmp2;
            }
            set
            {
                _writeableBmp2 = value;
                //*new propertyschanged event so that collections update us
                OnPropertyChanged("WriteableBmp2");

            }
        }

        WriteableBitmap _writeableBmp3 = BitmapFactory.New(200, 400);
        public WriteableBitmap WriteableBmp3
        {
            get
            {
                return _writeableBmp3;
            }
            set
            {
                _writeableBmp3 = value;
                //*new propertyschanged event so that collections update us
                OnPropertyChanged("WriteableBmp3");

            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed by another thread between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
