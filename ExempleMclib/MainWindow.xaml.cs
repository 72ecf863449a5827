/*
 * Talks to the native library through MediCapteursDllImport from a WPF window: it initializes the
 * device, reads 48 by 48 byte frames into one shared buffer, can upsample each frame by repeated
 * doubling, and draws the result into the view model's bitmap. Frames come either from a
 * System.Timers.Timer, whose ticks run on pool threads, or from a background thread that polls a
 * stopwatch until Stop clears Treel. Both paths share lesdata, nbimages, freqmesure and lechrono,
 * and pass UI updates to the Dispatcher. Init must succeed before the two continuous buttons are
 * enabled, and CloseInitBut releases the library.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AlviLor;
using Mclink_wrapper;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using reechant_regression;

namespace ExempleMclib
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {   public MainWindows_ViewModel MainVM;
        /// <summary>
        /// Frame size in cells; every buffer size and upsampled size below comes from these, and 48
        /// by 48 gives 2304 bytes per frame.
        /// </summary>
        private int nRow = 48;
        private int ncol = 48;
        /// <summary>
        /// Shared raw frame buffer, filled row after row: mcReadPodo writes into it on worker
        /// threads and Interpolation reads the same array, with no copy.
        /// </summary>
        private byte[] lesdata;
        private byte[,] lesdataen2D;
        /// <summary>
        /// Last matrix built by Interpolation; the queued Dispatcher delegate reads this field when
        /// it runs, so a newer frame can replace it first.
        /// </summary>
        private byte[,] matrice2D;
        private string IdDistri = "DISTRIBUTOR_ID_PLACEHOLDER";
        /// <summary>
        /// In timer mode it times each ten-tick window for the rate; in loop mode it also paces the
        /// reads by its elapsed milliseconds.
        /// </summary>
        private Stopwatch lechrono = new Stopwatch();
        private System.Timers.Timer letimer = new System.Timers.Timer();
        /// <summary>
        /// Loop-mode run flag: the read thread spins while it is true, and stopbut_Click sets it
        /// false to end that thread.
        /// </summary>
        private bool Treel = false;
        private DateTime derntemps = DateTime.Now;
        /// <summary>
        /// It starts at 1 so the first timer-mode rate covers ten ticks from the stopwatch start.
        /// The loop mode also uses this counter and sets it back to 1 when it starts.
        /// </summary>
        private int nbimages = 1;
        private int freqmesure = 0;
        /// <summary>
        /// How many times each frame is doubled in both directions before drawing; it is read from
        /// NbInterTxtbx when a mode starts or a single draw is asked for.
        /// </summary>
        private int Nbinterpolation=1;
        /// <summary>
        /// Count of reads that returned a negative code, reset when either continuous mode starts.
        /// </summary>
        private int nberreur = 0;

        public MainWindow() 
        {
            InitializeComponent();
            MainVM = new MainWindows_ViewModel();
            DataContext = MainVM;
            // The timer raises Elapsed on pool threads, so the handler takes its own lock and
            // hands UI work to the Dispatcher.
            letimer.Elapsed += Letimer_Elapsed;
            lesdata = new byte[nRow * ncol];
            lesdataen2D = new byte[nRow, ncol];
        }

        /// <summary>
        /// Single read: starts acquisition, then a worker thread waits 500 ms, reads one frame into
        /// lesdata and stops acquisition; the frame is stored but not drawn.
        /// </summary>
        private void lirebut_Click(object sender, System.Windows.RoutedEventArgs e) {
            MediCapteursDllImport.mcStartAcqContinue(40);
            new Thread(() => {
            Thread.Sleep(500);
            int gpodo = MediCapteursDllImport.mcReadPodo(lesdata);
            if (gpodo < 0)
                MessageBox.Show("Error:" + gpodo.ToString());
            MediCapteursDllImport.mcStopAcqContinue();
            }).Start();
        }

        /// <summary>
        /// Runs initialization, then sets a parameter; only when both return zero or more are the
        /// continuous buttons enabled and Init disabled.
        /// </summary>
        private void initbut_Click(object sender, System.Windows.RoutedEventArgs e) {
            mesurecontinuebut.IsEnabled = false;
            continubouclebut.IsEnabled = false;
            bool test = false;
            try {
                int res = MediCapteursDllImport.mcInitialization(IdDistri, 14, 1);
                if (res >=0) {
                    if (res>=0) res = MediCapteursDllImport.mcSetParameter(14, 0);
                    if (res >= 0) test = true;
                }
                if (test) {
                    MessageBox.Show("Init ok");
                    mesurecontinuebut.IsEnabled = true;
                    continubouclebut.IsEnabled = true;
                    initbut.IsEnabled = false;
                }
                else {
                    MessageBox.Show("Init error:" + res.ToString());
                    mesurecontinuebut.IsEnabled = false;
                    continubouclebut.IsEnabled = false;
                }
            }
            catch {
                // Any exception from the native calls lands here and is reported as busy, with
                // both continuous buttons left off.
                MessageBox.Show("Dll busy");
                mesurecontinuebut.IsEnabled = false;
                continubouclebut.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies a flat buffer into a 2D array, sending the j-th byte to [j % nbcolloc, j /
        /// nbcolloc], so xx is the first index; every call in this class passes equal counts, such
        /// as 96 and 96 after one doubling.
        /// </summary>
        public byte[,]DataToData2D(byte[] dataloc, int nblignloc,int nbcolloc) {
            byte[,] data2Dres = new byte[nblignloc,nbcolloc];
            int j = 0;
            for (int yy = 0; yy<nblignloc; yy++) {
                for (int xx = 0; xx < nbcolloc; xx++) {
                    data2Dres[xx, yy] = dataloc[j];
                    ++j;
                }
            }
            return data2Dres;
        }

        //Affiche les données reçues après interpolation 
        private void Interpolation(int interpoNb) {
            // Bytes 0 and 4 of the 12-byte result from mcGetCalculs are passed to the drawer as
            // min and max, and the 24 bytes from mcGetPodoCG go to it unchanged.
            byte[] lesdonneescalcul = new byte[12];
            byte[] data_of_podo_cg = new byte[24];
            MediCapteursDllImport.mcGetPodoCG(lesdata, data_of_podo_cg);
            MediCapteursDllImport.mcGetCalculs(lesdata, lesdonneescalcul);
            byte min = lesdonneescalcul[0];
            byte max = lesdonneescalcul[4];
            // Each buffer is four times the one before, because one mcDoubleImage doubles both
            // rows and columns: 2304, 9216, 36864 and 147456 bytes for 48, 96, 192 and 384 per
            // side.
            byte[] tempdata2 = new byte[lesdata.Count() * 4];
            byte[] tempdata4 = new byte[tempdata2.Count() * 4];
            byte[] tempdata8 = new byte[tempdata4.Count() * 4];
           // Values above 3 are capped and negative values draw the frame without interpolation.
           if(interpoNb>3) interpoNb = 3;
           if(interpoNb<0) interpoNb = 0;
           switch (interpoNb) {  //0 pas d'interpolation 1 2 3 retournent des images interpolés
                case 0:  
                    matrice2D = DataToData2D(lesdata,nRow,ncol);
                    break;
                case 1:
                    MediCapteursDllImport.mcDoubleImage(lesdata, tempdata2, nRow, ncol, 0);
                    matrice2D = DataToData2D(tempdata2, nRow*2, ncol*2);
                    break;
                case 2:
                    MediCapteursDllImport.mcDoubleImage(lesdata, tempdata2, nRow, ncol, 0);
                    MediCapteursDllImport.mcDoubleImage(tempdata2, tempdata4, nRow*2, ncol*2, 0);
                    matrice2D = DataToData2D(tempdata4, nRow * 4, ncol * 4);
                    break;
                // Three doublings chain through both intermediate buffers to reach 384 by 384.
                case 3:
                    MediCapteursDllImport.mcDoubleImage(lesdata, tempdata2, nRow, ncol, 0);
                    MediCapteursDllImport.mcDoubleImage(tempdata2, tempdata4, nRow * 2, ncol * 2, 0);
                    MediCapteursDllImport.mcDoubleImage(tempdata4, tempdata8, nRow * 4, ncol * 4, 0);
                    matrice2D = DataToData2D(tempdata8, nRow * 8, ncol * 8);
                    break;
            }
            // Drawing runs on the UI thread; it receives the Nbinterpolation field as its level,
            // not the clamped interpoNb.
            this.Dispatcher.BeginInvoke((ThreadStart)delegate {
                this.MainVM.WriteableBmp1 = AlviLor.OptimiDraw.dessinermatricecapteursOptimis(matrice2D,min,max,Nbinterpolation,data_of_podo_cg);
            });
        }

        /// <summary>
        /// Stops both modes: the timer, the stopwatch, device acquisition, and the loop thread
        /// through Treel.
        /// </summary>
        private void stopbut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            letimer.Stop();
            lechrono.Stop();
            MediCapteursDllImport.mcStopAcqContinue(); 
            Treel = false;
        }


        private void Letimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while the previous one still runs is skipped, so only one thread
            // at a time uses lesdata and the counters.
            if (!Monitor.TryEnter(letimer)) return;
            try {
                // A negative code only raises the error count; the frame is still drawn below.
                int r = MediCapteursDllImport.mcReadPodo(lesdata); 
                if (r < 0) {
                    nberreur++;
                }
                if (nbimages == 10) {
                    // Rate over the last ten ticks is 10 * 1000 / elapsed ms, so 10 ticks in 500
                    // ms gives 20.
                    freqmesure = (int)(nbimages * 1000d / lechrono.ElapsedMilliseconds);
                    lechrono.Restart();
                    // Set to 0 here and raised to 1 below, so every later window also spans ten
                    // ticks, like the first.
                    nbimages = 0;
                    this.Dispatcher.BeginInvoke((ThreadStart)delegate {
                        this.MainVM.Freqaffimage = freqmesure.ToString() ;
                    });
                }
                nbimages++;
                Interpolation(Nbinterpolation);
            }
            finally { Monitor.Exit(letimer); }
        }
        /// <summary>
        /// Resets the counters, reads the rate and the doubling count, starts acquisition, then
        /// starts the stopwatch and the timer together.
        /// </summary>
        private void mesurecontinuebut_Click_1(object sender, System.Windows.RoutedEventArgs e) {
            freqmesure = 0;
            nbimages = 1;
            nberreur = 0;
            // The frequency must be a positive whole number. The period is 1000 / freq ms, so
            // 20 Hz gives 50 ms.
            int freq;
            if (!int.TryParse(freqtxtbx.Text, out freq) || freq <= 0) {
                MessageBox.Show("Frequency error");
                return;
            }
            int interval = (int)(1000d / freq);
            // Non-numeric text makes Convert.ToInt32 throw; the value is not clamped here, and
            // Interpolation caps it at 3.
            Nbinterpolation = System.Convert.ToInt32(NbInterTxtbx.Text);
            // In this mode acquisition always starts at 40, whatever rate was typed.
            MediCapteursDllImport.mcStartAcqContinue(40);
            // The TimeSpan round trip keeps the same milliseconds; the division above truncates,
            // so 30 Hz gives 33 ms.
            letimer.Interval = TimeSpan.FromMilliseconds(interval).TotalMilliseconds;
            lechrono.Restart();
            letimer.Start();
        }

        /// <summary>
        /// Draws the current contents of lesdata once on the UI thread, without a new read.
        /// </summary>
        private void dessinerbut_Click(object sender, System.Windows.RoutedEventArgs e) {
            Nbinterpolation = System.Convert.ToInt32(NbInterTxtbx.Text);
            Interpolation(Nbinterpolation);
        }

        private void continubouclebut_Click(object sender, System.Windows.RoutedEventArgs e) {
            // A second click while the loop runs starts no second loop.
            if (Treel) return;
            nberreur = 0;
            nbimages = 1;
            int freq;
            if (!int.TryParse(freqtxtbx.Text, out freq) || freq <= 0) {
                MessageBox.Show("Frequency error");
                return;
            }
            // The interval uses the rate as typed, before the cap to 50 below, so 100 Hz gives 10
            // ms while acquisition is asked for 50.
            int interval = (int)(1000.0 / freq);
            Nbinterpolation = Convert.ToInt32(NbInterTxtbx.Text);
            if (freq > 50) {
                freq = 50;
                freqtxtbx.Text = "50";
            }
            // The library rate is at least 40: 20 Hz asks for 40 and 45 Hz asks for 45.
            int freqdll = 40;
            if (freq > freqdll) freqdll = freq;
            int res = MediCapteursDllImport.mcStartAcqContinue(freqdll);
            if (res >= 0) {
                // Blocks the UI thread for 500 ms before the read loop starts. Treel is set here,
                // so a Stop clicked before the thread runs still ends it.
                Thread.Sleep(500);
                Treel = true;
                new Thread(() => {
                    lechrono.Restart();
                    long tps = 0;
                    // Busy-polls the stopwatch; once at least interval ms have passed, it adds
                    // them to tps, restarts the stopwatch and reads one frame.
                    while (Treel) {
                        if (lechrono.ElapsedMilliseconds >= interval) {
                            tps += lechrono.ElapsedMilliseconds;
                            lechrono.Restart();
                            int r = MediCapteursDllImport.mcReadPodo(lesdata);
                            Console.WriteLine(r.ToString());
                            if (r < 0) {
                                nberreur++;
                            }
                            else {
                                // Rate over nine good frames, where tps also holds the ms of
                                // failed reads: nine frames at 50 ms each give 9 * 1000 / 450 =
                                // 20.
                                if (nbimages == 9) {
                                    freqmesure = (int)(nbimages * 1000d / tps);
                                    tps = 0;
                                    // Set to 0 and raised to 1 below, so later windows count nine
                                    // frames, like the first, which starts at 1.
                                    nbimages = 0;
                                    this.Dispatcher.BeginInvoke((ThreadStart)delegate {
                                        this.MainVM.Freqaffimage = freqmesure.ToString();
                                    });
                                }
                                nbimages++;
                                Interpolation(Nbinterpolation);
                            }
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Stops acquisition, waits 500 ms on the UI thread, then releases the library; Init is
        /// enabled again only if the release returns zero or more.
        /// </summary>
        private void CloseInitBut_Click(object sender, System.Windows.RoutedEventArgs e) {
            MediCapteursDllImport.mcStopAcqContinue();
            Thread.Sleep(500);
            int res = MediCapteursDllImport.mcRelease();
            if (res >= 0)
                initbut.IsEnabled = true;
        }
	}
}
