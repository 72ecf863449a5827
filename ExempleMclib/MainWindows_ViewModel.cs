/*
 * Holds the two values the window binds to, the drawn frame and the measured rate text. Each
 * setter stores the value and raises PropertyChanged with the property's name, even when the value
 * has not changed. MainWindow sets these from Dispatcher delegates, so the notifications fire on
 * the UI thread.
 */
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows;


namespace ExempleMclib
{
    public class MainWindows_ViewModel : INotifyPropertyChanged
    {
        #region public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region public WriteableBitmap WriteableBmp1 {get;set; }
        /// <summary>
        /// A blank 200 by 400 bitmap from BitmapFactory, shown until the first drawn frame replaces
        /// it.
        /// </summary>
        private WriteableBitmap _writeableBmp1 = BitmapFactory.New(200, 400);
        public WriteableBitmap WriteableBmp1
        {
            get { return _writeableBmp1; }
            set
            {
                _writeableBmp1 = value;
                OnPropertyChanged("WriteableBmp1");
            }
        }
        #endregion

        #region public string Freqaffimage {get;set; }
        private string _freqaffimage = "...";
        public string Freqaffimage
        {
            get { return _freqaffimage; }
            set
            {
                _freqaffimage = value;
                OnPropertyChanged("Freqaffimage");
            }
        }
        #endregion

        #region protected virtual void OnPropertyChanged(string propertyName)
        /// <summary>
        /// With no subscribers the event is null and nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
