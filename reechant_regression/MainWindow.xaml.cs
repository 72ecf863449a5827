using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

using Mclink_wrapper;
using Color = System.Windows.Media.Color;

namespace reechant_regression
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindows_ViewModel MainVM;
         
        /// <summary>
        /// Raw frame as read from the device: 1600 bytes, consumed row by row (index = j*40 + i)
        /// and stored in 2D as [column, row].
        /// </summary>
        private byte[] lesdata = new byte[40 * 40];
        private double exactitudevisee = 5.0; // en nombre de pixel par carrés
        private byte seuilbasgal = 0;
        /// <summary>
        /// Replaced by a new array on each calculer() call and may grow by 2× per interpolation
        /// pass, so its size is not always 40×40.
        /// </summary>
        private byte[,] lesdataen2D = new byte[40, 40]; //les données en 2D affichées en haut à droite (optimisé + quadrillés)

        private System.Timers.Timer letimer = new System.Timers.Timer();
        private datacodage Lesdatacodage = new datacodage();

        /// <summary>
        /// Output of AlgoCompressionNew and input of DecoderdataNew; the three lists must come from
        /// the same encoding pass or the decoder's indexes fall out of step.
        /// </summary>
        public class datacodage
        {
            /// <summary>
            /// Holds 40 flags for each row kept in masqueL, concatenated in row order; rows whose
            /// masqueL entry is false add nothing here.
            /// </summary>
            public List<Boolean> MasqueCcomplet = new List<Boolean>(); //Liste des booléens de ceux qui sont non nuls en tout
            /// <summary>
            /// One byte per true flag in MasqueCcomplet, in the same row-then-column order.
            /// </summary>
            public List<byte> Lesdatacode = new List<byte>(); //les données recuperées par le capteur pour les colonnes non-nul
            /// <summary>
            /// Exactly one entry per row (40), true when at least one cell in that row reached the
            /// threshold.
            /// </summary>
            public List<Boolean> masqueL = new List<Boolean>(); //liste des booléens si la ligne est nulle en tout ou pas
        }

        /// <summary>
        /// Sizes reported by the two encoders; in continuous mode they accumulate across ticks and
        /// are reset only by mesurecontinuebut_Click.
        /// </summary>
        int totalAlgoNew = 0;
        int totalAlgoOld = 0;

        //-----------------------------------------------------------------
        public MainWindow()
        {
            InitializeComponent();
            MainVM = new MainWindows_ViewModel();
            // The three Image controls bind WriteableBmp1..3, so the view model must be the
            // DataContext before any image is assigned.
            this.DataContext = MainVM; //pour le binding des images
        }

        //Algo 2 (optimisé et quadrillé)
        private WriteableBitmap dessinermatricecapteursOptimis(byte[,] tablvaleurs, byte seuil, byte lemax)
        {
            // Dimension 0 is the column index and dimension 1 the row, matching how every array in
            // this file is filled.
            int nbcol = tablvaleurs.GetLength(0);
            int nbligne = tablvaleurs.GetLength(1);
            byte[,] tabloptimise = new byte[nbcol, nbligne];
            // Array.Copy treats a rectangular array as flat, so tablvaleurs.Length copies every
            // cell.
            System.Array.Copy(tablvaleurs, tabloptimise, tablvaleurs.Length);

            // Set the resolution of the image.
            int resx = nbcol * 3;
            int resy = nbligne * 3;

            // Forces a square bitmap, so a non-square matrix leaves a black band on the shorter
            // side.
            if (resx > resy)
                resy = resx;
            else
                resx = resy;

            WriteableBitmap wbm = BitmapFactory.New(resx, resy);
            wbm.Clear(Colors.Black);

            // Integer division; with the ×3 resolution each cell is a 3×3 block, e.g. 40 columns
            // give a 120 px image.
            int largeurcarre = (int)(resx / nbcol);
            int hauteurcarre = (int)(resy / nbligne);

            // Obtain the WriteableBitmapContext. It will unlock the bitmap at
            // the end of the using statement.
            using (wbm.GetBitmapContext())
            {

                int x0 = 0;
                int y0 = 0;
                byte val = 0;
                byte newval = 0;

                //remplir l'image pixel par pixel && optimisé à 255
                for (int j = 0; j < nbligne; j++)
                {
                    for (int i = 0; i < nbcol; i++)
                    {

                        //Algo2
                        val = tablvaleurs[i, j];
                        // Cells at or below the threshold stay black because the bitmap was
                        // cleared to black.
                        if (val > seuil)
                        {
                            // Scales so that lemax maps to 255; a value above lemax, or any value
                            // when lemax is 0, is drawn at 255.
                            newval = (byte)Math.Min(255.0, val * 255.0 / lemax);
                            tabloptimise[i, j] = newval;
                            Color col = ColorFromHrapide(newval);
                            x0 = i * largeurcarre;
                            y0 = j * hauteurcarre;
                            wbm.FillRectangle(x0, y0, x0 + largeurcarre, y0 + hauteurcarre, col);
                        }

                    }
                }


                return wbm;//write bitmap
            } // En fin de bloc using

        } //Fin de dessinermatricecapteursOptimis

        /// <summary>
        /// Maps 0..255 onto a hue wheel in 60-unit sectors after inverting it, so 255 becomes hue 0
        /// (pure red) and 0 becomes hue 255 (sector 4, blue/magenta side).
        /// </summary>
        public Color ColorFromHrapide(double hue)
        {
            hue = 255 - hue;
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;

            // Position within the sector, 0 to <1; e.g. hue 90 gives hi = 1 and f = 0.5.
            double f = hue / 60 - Math.Floor(hue / 60);

            byte v = 255;
            byte p = 0;
            byte q = Convert.ToByte(255 * (1 - f));
            byte t = Convert.ToByte(255 * f);

            if (hi == 0)     //FF0000 to ffff00
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }
        //===========================================================================

        //TOUCHES
        //-----------------------------------------------------------------
        private void lirebut_Click(object sender, RoutedEventArgs e)
        {
            MediCapteursDllImport.mcReadPodo(lesdata);
        }

        private BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
            
        }

        /// <summary>
        /// Writes the values of row index 1 of the matrix as white text along the top and publishes
        /// the result as the second image.
        /// </summary>
        public void DrawTextonWritablebitmap(WriteableBitmap writeableBitmap, byte[,] latablevaleurorigine)
        {
            using (Bitmap bitmap = BitmapFromWriteableBitmap(writeableBitmap))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (System.Drawing.Font police = new System.Drawing.Font("Tahoma", 14))
            {
                // Both operands are int, so the spacing is truncated before it is stored as a double.
                double facteurmulti = bitmap.Width / latablevaleurorigine.GetLength(0);
                for (int i = 0; i < latablevaleurorigine.GetLength(0); i++)
                {
                    //Top
                    g.DrawString(latablevaleurorigine[i, 1].ToString(),
                        police,
                        System.Drawing.Brushes.White,
                        new System.Drawing.PointF((float)(i * facteurmulti), 10));
                }
            
                MainVM.WriteableBmp2 = new WriteableBitmap(BitmapToImageSource(bitmap));
            }

        }

        /// <summary>
        /// Goes through PNG because System.Drawing cannot read WPF bitmaps directly.
        /// </summary>
        private Bitmap BitmapFromWriteableBitmap(WriteableBitmap writeBmp)
        {
            Bitmap bmp;
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(writeBmp));

                enc.Save(outStream);
                // A GDI+ Bitmap built on a stream needs that stream for its whole lifetime, so
                // the bitmap returned is a copy that no longer reads the stream.
                using (Bitmap surflux = new Bitmap(outStream))
                    bmp = new Bitmap(surflux);

            }
            return bmp;
        }

        public BitmapImage ConvertWriteableBitmapToMediaBitmapImage(WriteableBitmap wbm)
        {
            BitmapImage bi = new BitmapImage();

            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(wbm));
                encoder.Save(stream);

                bi.BeginInit();
                // OnLoad reads all pixels during EndInit, so the image survives disposal of the
                // stream; Freeze makes it usable from other threads.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = stream;
                bi.EndInit();
                bi.Freeze();
            }
            return bi;
        }

        private void initbut_Click(object sender, RoutedEventArgs e)
        {
            MediCapteursDllImport.mcInitialization("00000000-0000-0000-0000-000000000000", 5, 1);
            MediCapteursDllImport.mcSetParameter(14, 0);
        }
        
        private void calculbut_Click(object sender, RoutedEventArgs e)
        {
            calculer();
        }

        private void plusbut_Click(object sender, RoutedEventArgs e)
        {
            // The threshold is a byte, so it stops at 255.
            seuiltxtbx.Text = Math.Min(Convert.ToByte(seuiltxtbx.Text) + 1, 255).ToString();
            calculer();
        }

        private double calculer()
        {


            //-------------
            lesdata[40 + 1] = 0;
            byte seuil = Convert.ToByte(seuiltxtbx.Text);
            int total = 0;
            int nbvaleurtot = 0;
            byte maxobs = 0;
            byte minobs = 255;
            byte val = 0;
            int index = 0;

            lesdataen2D = new byte[40, 40];
            for (int j = 0; j < 40; j++)
            {
                for (int i = 0; i < 40; i++)
                {
                    val = lesdata[index];

                    //recup min& max
                    if (val < minobs && val > seuil)
                        minobs = val;
                    if (val > maxobs)
                        maxobs = val;

                    if (val > seuil)
                    {
                        total += val;
                        nbvaleurtot++;
                    }
                    lesdataen2D[i, j] = val;
                    index += 1;
                }
            }

            // Each pass doubles both dimensions: 40 → 80 → 160; the threshold and scaling below
            // apply to the enlarged matrix.
            for (int j = 0; j < Convert.ToInt16(nbinterptxtbx.Text); j++)
            {
                byte[,] matcarre = resizeBilinearGray2D(lesdataen2D, 2, 2);
                lesdataen2D = matcarre;
            }
            MainVM.WriteableBmp1 = dessinermatricecapteursOptimis(lesdataen2D, seuil, Convert.ToByte(maxtxtbx.Text));
                

            minobslbl.Content = minobs.ToString();
            maxobslbl.Content = maxobs.ToString();
            nbcaptlbl.Content = nbvaleurtot.ToString();
            double moy = 0;
            if (nbvaleurtot > 0)
            {
                // Mean over the sensors above the threshold only; 0 when none qualify.
                moy = (double)total / (double)nbvaleurtot;
            }
            moyennelbl.Content = moy.ToString("0.00");
            return moy;
        }

        // Byte 1d vers 2d
        public byte[,] DataToData2D(byte[] dataloc, int nblignloc, int nbcolloc)
        {
            // Size is [nblignloc, nbcolloc] but it is filled as [i, j] with i over columns, so
            // callers pass equal sizes (40×40 or 320×320).
            byte[,] lamatrice = new byte[nblignloc, nbcolloc];
            int index = 0;
            for (int j = 0; j < nblignloc; j++)
            {
                for (int i = 0; i < nbcolloc; i++)
                {
                    lamatrice[i, j] = dataloc[index];
                    index += 1;
                }
            }
            return lamatrice;
        }

        //rajouter de la data pour matrice à faible résolution
        public byte[,] resizeBilinearGray2D(byte[,] pixels, int coefmultipliX, int coefmultipliY)
        {
            int w = pixels.GetLength(0);
            int h = pixels.GetLength(1);
            int w2 = w * coefmultipliX, h2 = h * coefmultipliY;
            byte[,] lamatricedest = new byte[w2, h2];

            int a, b, c, d, x, y;
            // Ratio (w-1)/w2 keeps x+1 inside the source: for w = 40, w2 = 80 the largest x is
            // (int)(39/80*79) = 38.
            float x_ratio = ((float)(w - 1)) / w2;
            float y_ratio = ((float)(h - 1)) / h2;
            float x_diff, y_diff;
            int ii;
            for (int i = 0; i < h2; i++)
            {
                for (int j = 0; j < w2; j++)
                {
                    x = (int)(x_ratio * j);
                    y = (int)(y_ratio * i);
                    x_diff = (x_ratio * j) - x;
                    y_diff = (y_ratio * i) - y;
                    a = pixels[x, y] & 0xff;
                    b = pixels[x + 1, y] & 0xff;
                    c = pixels[x, y + 1] & 0xff;
                    d = pixels[x + 1, y + 1] & 0xff;

                    // Bilinear weights sum to 1, so the result stays within 0..255 before the byte
                    // cast.
                    ii = (int)(a * (1 - x_diff) * (1 - y_diff) + b * (x_diff) * (1 - y_diff) +
                                c * (y_diff) * (1 - x_diff) + d * (x_diff * y_diff));
                    lamatricedest[j, i] = (byte)ii;
                }
            }
            return lamatricedest;
        }

        // fonction pour transformer la matrice des capteurs (simulation moins de capteurs)
        // Tableau 40x40 -> nouvelle matrice de 26x26 par exemple
        private byte[,] simulcapteursCarreChangedef(byte[,] anciennematrice)
        {
            int nbligne = anciennematrice.GetLength(0);
            int nbcol = anciennematrice.GetLength(1);
            // e.g. 40 / 1.5 gives 26; the last row and column of the result are left at zero by
            // the loops below.
            int nouvellelargmatrice = (int)(nbligne / 1.5);
            int nouvellehautmatrice = (int)(nbcol / 1.5);
            //-----------
            byte[,] nouvellematrice = new byte[nouvellelargmatrice, nouvellehautmatrice];
            for (int j = 0; j < (nouvellehautmatrice - 1); j++)
            {
                for (int i = 0; i < (nouvellelargmatrice - 1); i++)
                {
                    double valueavantl = (i * 1.5);
                    double valueavanth = (j * 1.5);
                    //pour la formule modulable pour le taux ancien->nouvelle matrice
                    double multiL1 = 1;
                    double multiL2 = 0.5;
                    double multiH1 = 1;
                    double multiH2 = 0.5;
                    // i*1.5 is whole only when i is even, so odd i take the other pair of weights.
                    if (!(i % 2 == 0))
                    {
                        multiL1 = 0.5;
                        multiL2 = 1;
                    }
                    if (!(j % 2 == 0))
                    {
                        multiH1 = 0.5;
                        multiH2 = 1;
                    }



                    //je prends le point haut gauche*moitier + le droit *moitie + bas dessous *moitie + droit derriere
                    nouvellematrice[i, j] = (byte)((anciennematrice[(int)valueavantl, (int)valueavanth] * multiL1 * multiH1 +
                                                anciennematrice[(int)valueavantl + 1, (int)valueavanth] * multiL2 * multiH1 +
                                                anciennematrice[(int)valueavantl, (int)valueavanth + 1] * multiL1 * multiH2 +
                                                anciennematrice[(int)valueavantl + 1, (int)valueavanth + 1] * multiL2 * multiH2) / 2.25);

                }
            }
            return nouvellematrice;
        }

        // fonction pour transformer la matrice des capteurs (simulation moins de capteurs)
        // Tableau 40x40 -> nouvelle matrice de 20x40
        private byte[,] simulcapteursrectangulairesV2(byte[,] anciennematrice)
        {
            int nbligne = anciennematrice.GetLength(0);
            int nbcol = anciennematrice.GetLength(1);

            byte[,] nouvellematrice = new byte[nbligne, nbcol];
            for (int j = 0; j < (nbcol - 1); j++)
            {
                for (int i = 0; i < (nbligne - 1); i++)
                {
                    List<double> lesvaleurs = new List<double>();
                    lesvaleurs.Add(anciennematrice[i, j]);
                    lesvaleurs.Add(anciennematrice[i + 1, j]);
                    nouvellematrice[i, j] = moyenne(lesvaleurs);
                    nouvellematrice[i + 1, j] = nouvellematrice[i, j];
                    // Steps two columns per pass, writing the averaged pair into both cells; the
                    // last row (j = nbcol-1) is left at zero.
                    i += 1;
                }
            }

            return nouvellematrice;
        }

        // fonction pour transformer la matrice des capteurs (simulation moins de capteurs)
        // Tableau 40x40 -> nouvelle matrice de 20x40
        private byte[,] simulcapteursrectangulaires(byte[,] anciennematrice, int nouvellelargmatrice)
        {
            int nbligne = anciennematrice.GetLength(0);
            int nbcol = anciennematrice.GetLength(1);

            byte[,] nouvellematrice = new byte[nouvellelargmatrice, nbcol];
            for (int k = 0; k < nbcol; k++)
            {
                for (int u = 0; u < nouvellelargmatrice; u++)
                {
                    List<double> lesvaleurs = new List<double>();
                    // Reads columns u*2 and u*2+1, so nouvellelargmatrice must be at most half of
                    // dimension 0.
                    lesvaleurs.Add(anciennematrice[u * 2, k]);
                    lesvaleurs.Add(anciennematrice[u * 2 + 1, k]);
                    nouvellematrice[u, k] = moyenne(lesvaleurs);
                }
            }

            return nouvellematrice;
        }

        private byte moyenne(List<double> lesvaleurs)
        {
            double total = 0;
            for (int i = 0; i < lesvaleurs.Count; i++)
            {
                total += lesvaleurs[i];
            }
            // Truncates toward zero; an empty list gives NaN, and its byte cast has no defined
            // value.
            return (byte)(total / lesvaleurs.Count);
        }

        private void moinsbut_Click(object sender, RoutedEventArgs e)
        {
            seuiltxtbx.Text = Math.Max(Convert.ToByte(seuiltxtbx.Text) - 1, 0).ToString();
            calculer();
        }

        //l'algoOrigine prend un paramètre en plus pour savoir-si on veut le double de l'image
        private void AlgoOrigine(byte seuilbas, Boolean cumule = false, Boolean interpodll = false)
        {
            byte[,] matrice2D;

            int nbligne = 40;
            int nbcol = 40;

            //real
            if (interpodll==true)
            {
                // Each mcDoubleImage call doubles both sides, so three passes turn 40×40 into
                // 320×320 (1600 × 64 bytes); the buffers are sized 4× per step.
                byte[] tempdata2 = new byte[lesdata.Count() * 4];
                byte[] tempdata4 = new byte[tempdata2.Count() * 4];
                byte[] tempdata8 = new byte[tempdata4.Count() * 4];
                MediCapteursDllImport.mcDoubleImage(lesdata, tempdata2, nbligne, nbcol, 0);
                MediCapteursDllImport.mcDoubleImage(tempdata2, tempdata4, nbligne * 2, nbcol * 2, 1);
                MediCapteursDllImport.mcDoubleImage(tempdata4, tempdata8, nbligne * 4, nbcol * 4, 0);

                //matrice2D
                matrice2D = DataToData2D(tempdata8, nbligne*8, nbcol*8);
            }
            else
            {
                //matrice2D
                matrice2D = DataToData2D(lesdata, nbligne, nbcol);
            }
            
            //algo de compression de base

            int ligneMin = matrice2D.GetLength(1); //haut du rectangle
            int ligneMax = 0; //bas du rectangle
            int colMin = matrice2D.GetLength(0);  //gauche du rectangle
            int colMax = 0;   //droite du rectangle
            bool start;
            bool axInit = false;

            for (int ligne = 0; ligne < matrice2D.GetLength(0); ligne++)
            {
                start = false;
                for (int col = 0; col < matrice2D.GetLength(1); col++)
                {
                    // Unlike calculer, a value equal to the threshold counts as active here.
                    if (matrice2D[col, ligne] >= seuilbas)
                    {
                        if (col < colMin)
                            colMin = col;
                        if (col > colMax)
                            colMax = col;
                        start = true;
                        axInit = true;
                    }
                }
                if (start == true)
                {
                    if (ligne < ligneMin)
                        ligneMin = ligne;
                    if (ligne > ligneMax)
                        ligneMax = ligne;
                }
            }
            //calcul du nombre de capteurs utilisé pour le compresseur
            int nbCaptUtile = 0;
            //surface du rectangle
            if (axInit) //analyse non vide contre try catch
                nbCaptUtile = ((colMax - colMin) + 1) * ((ligneMax - ligneMin) + 1) + 8;

            //dans le cas où on veut récuperer le nombre de capteur total utilisé
            if (cumule)
                totalAlgoOld += nbCaptUtile;
            else
                totalAlgoOld = nbCaptUtile;

            // MAJ du label et de l'image
            Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                lbl1.Content = totalAlgoOld.ToString();
                MainVM.WriteableBmp1 = dessinermatricecapteursOptimis(matrice2D, seuilbas, 255);
            }));
        }

        private void algo0but_Click(object sender, RoutedEventArgs e)
        {
            AlgoOrigine(seuilbasgal, false, true);
        }

        private datacodage AlgoCompressionNew(byte seuilbas, Boolean cumule = false)
        {
            int nbligne = 40;
            int nbcol = 40;

            byte[,] matrice2D = DataToData2D(lesdata, nbligne, nbcol);

            //algo de compression de base
            bool start = false;
            List<Boolean> masqueL = new List<Boolean>();
            int totalcapt = 0;
            int nblignecomplet = 0;
            List<bool> masqueEnLigne = new List<bool>();    //masque en ligne
            List<bool> masqueCcomplet = new List<bool>();   //masque des colonnes valides
            List<byte> datacodees = new List<byte>();       //liste des données comprimées

            for (int ligne = 0; ligne < matrice2D.GetLength(0); ligne++)
            {
                start = false;
                for (int col = 0; col < matrice2D.GetLength(1); col++)
                {
                    // Same threshold rule as AlgoOrigine (>=), so the two counts compare the same
                    // set of cells.
                    if (matrice2D[col, ligne] >= seuilbas)
                    {
                        start = true;
                        masqueEnLigne.Add(true);
                        datacodees.Add(matrice2D[col, ligne]);
                        totalcapt++;
                    }
                    else
                        masqueEnLigne.Add(false);
                }
                masqueL.Add(start);
                if (start == true)
                {
                    // Column flags are kept only for rows that have at least one active cell.
                    masqueCcomplet.AddRange(masqueEnLigne);
                    nblignecomplet++;
                }
                masqueEnLigne.Clear(); //on nettoye la liste
            }

            int nbCaptUtile = 0;
            if (totalcapt != 0)
                nbCaptUtile = 7 + 5 * nblignecomplet + totalcapt;

            //dans le cas où on veut récuperer le nombre de capteur total utilisé
            if (cumule)
                totalAlgoNew += nbCaptUtile;
            else
                totalAlgoNew = nbCaptUtile;

            //MAJ du label
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                lbloptim.Content = totalAlgoNew.ToString();
            }));
           
            datacodage newdata = new datacodage();
            newdata.Lesdatacode = datacodees;
            newdata.MasqueCcomplet = masqueCcomplet;
            newdata.masqueL = masqueL;

            return newdata;
        }

        private void algo1but_Click(object sender, RoutedEventArgs e)
        {
            Lesdatacodage = AlgoCompressionNew(seuilbasgal);
        }

        private void decod1_Click(object sender, RoutedEventArgs e)
        {
            DecoderdataNew(Lesdatacodage); //decodage de la méthode "new"
        }

        private void DecoderdataNew(datacodage Datacodageloc)
        {
            // Fixed at 40×40, matching AlgoCompressionNew, which always reads the raw 40×40 frame.
            byte[,] leblocdecode = new byte[40, 40];
            int index = 0; //le byte
            int index2 = 0; //4 bit fois le nb de ligne (feuille de résultats papier)
            for (int i = 0; i < leblocdecode.GetLength(0); i++)
            {
                // Rows flagged false consume nothing from MasqueCcomplet, which is why index2
                // advances only inside kept rows. Before any encoding masqueL is empty and every
                // row stays at 0.
                if (i < Datacodageloc.masqueL.Count && Datacodageloc.masqueL[i])
                {
                    for (int j = 0; j < leblocdecode.GetLength(1); j++)
                    {
                        if (Datacodageloc.MasqueCcomplet[index2])
                        {
                            leblocdecode[j, i] = Datacodageloc.Lesdatacode[index];
                            index += 1;
                        }
                        index2 += 1;
                    }
                }
                
            }
            MainVM.WriteableBmp2 = dessinermatricecapteursOptimis(leblocdecode, 0, 255);

        }

        private void mesurecontinuebut_Click(object sender, RoutedEventArgs e)
        {
            totalAlgoNew = 0; //réinit
            totalAlgoOld = 0;
            // A 20 ms tick; the Elapsed handler runs on a thread-pool thread and skips a tick that
            // comes while the previous one still runs.
            letimer.Interval = TimeSpan.FromMilliseconds(20).TotalMilliseconds;
            // Removing before adding keeps a single subscription when Start is pressed repeatedly.
            letimer.Elapsed -= new ElapsedEventHandler(this.Letimer_Elapsed);
            letimer.Elapsed += new ElapsedEventHandler(this.Letimer_Elapsed);
            letimer.Start();
        }

        private void Letimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while the previous one still runs is skipped, so only one thread
            // at a time uses lesdata and the running totals.
            if (!Monitor.TryEnter(letimer)) return;
            try
            {
                MediCapteursDllImport.mcReadPodo(lesdata);
                AlgoOrigine(seuilbasgal, true, true);
                Lesdatacodage = AlgoCompressionNew(seuilbasgal, true);
            }
            finally
            {
                Monitor.Exit(letimer);
            }
        }

        private void stopbut_Click(object sender, RoutedEventArgs e)
        {
            letimer.Stop();
        }

        private void seuiltxtbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            byte nouveauseuil;
            // Text that is not a byte is ignored, keeping the previous threshold.
            if (byte.TryParse(seuiltxtbx.Text, out nouveauseuil))
                seuilbasgal = nouveauseuil;
        }
    }
}
