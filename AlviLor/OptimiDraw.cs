/*
 * Renders a 2D byte matrix of sensor readings as a square WriteableBitmap heat map, using the
 * WriteableBitmapEx drawing extensions. dessinermatricecapteursOptimis sizes the bitmap and fills
 * one rectangle per cell above the threshold, coloured by ColorFromHrapide. It then optionally
 * overlays three grey dots from CdP and four green lines from tanCoor. Both overlays map their
 * coordinates through Cordist, which turns a value on a 4000-wide normalized scale into a pixel
 * position. All drawing happens inside one bitmap context, released when the method returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlviLor
{
    public static class OptimiDraw
    {

        /// <summary>
        /// Cells at or below seuil stay black. CdP must hold at least 24 bytes (three X,Y int
        /// pairs), and tanCoor at least 16 ints (four x1,y1,x2,y2 segments).
        /// </summary>
        public static WriteableBitmap dessinermatricecapteursOptimis(byte[,] tablvaleurs, byte seuil, byte lemax,int Nbinterpolation, byte[] CdP = null, int[] tanCoor = null)
        {
            int nbcol = tablvaleurs.GetLength(0);
            int nbligne = tablvaleurs.GetLength(1);
            byte[,] table = new byte[nbcol, nbligne];

            Array.Copy(tablvaleurs, table, tablvaleurs.Length);

            // Each cell is nominally 3 pixels, then the bitmap is made square on the larger side;
            // e.g. 10 columns by 5 rows gives 30 by 15, widened to 30 by 30.
            int Lbitmap = nbcol * 3;
            int Hbitmap = nbligne * 3;

            if (Lbitmap > Hbitmap)
            { Hbitmap = Lbitmap; }
            else { Lbitmap = Hbitmap; }

            WriteableBitmap wbmp = BitmapFactory.New(Lbitmap, Hbitmap);

            wbmp.Clear(Colors.Black);

            // Squaring stretches cells along the shorter axis: in the 10 by 5 example, cells are 3
            // wide and 6 tall. Integer truncation can leave unused pixels at the right or bottom
            // edge; e.g. 7 columns in 30 pixels gives cells 4 wide, covering 28.
            int tailleDuPointL = (int) ((double) Lbitmap / (double) nbcol);
            int tailleDuPointH = (int) ((double) Hbitmap / (double)nbligne);


            using (wbmp.GetBitmapContext())
            {

                int x0 = 0, y0 = 0;
                byte valeur = 0, newval = 0;


                for (int j = 0; j < nbligne; j++)
                {
                    for (int i = 0; i < nbcol; i++)
                    {
                        valeur = tablvaleurs[i, j];

                        // Values are rescaled so that lemax maps to 255 before colouring; e.g.
                        // valeur 100 with lemax 200 gives 127.5, truncated to 127.
                        if (valeur > seuil)
                        {
                            // calcul esthétique et visuel !
                            newval =(byte)(valeur * 255.0 / lemax);

                            table[i, j] = newval;

                            Color coul = ColorFromHrapide(newval);

                            x0 = i * tailleDuPointL;
                            y0 = j * tailleDuPointH;

                            wbmp.FillRectangle(x0, y0, x0 + tailleDuPointL, y0 + tailleDuPointH, coul);
                        }
                    }
                }

                // on marque le PP s'il il y en a un en 4 ème position de paramètre
                if (CdP != null)
                {
                    // Each point takes 8 bytes of CdP: an X int at offsets 0, 8 and 16, and its Y
                    // int 4 bytes later, decoded in the machine's byte order. X is scaled against
                    // the width and Y against the height, and the dot radius grows with
                    // Nbinterpolation.
                    wbmp.FillEllipseCentered(Cordist( BitConverter.ToInt32(CdP, 0), Lbitmap, Nbinterpolation), Cordist( BitConverter.ToInt32(CdP,4), Hbitmap, Nbinterpolation), 2*Nbinterpolation, 2*Nbinterpolation, Color.FromArgb(255,100,100,100));
                    wbmp.FillEllipseCentered(Cordist(BitConverter.ToInt32(CdP, 8), Lbitmap, Nbinterpolation), Cordist(BitConverter.ToInt32(CdP, 12), Hbitmap, Nbinterpolation), 2 * Nbinterpolation, 2 * Nbinterpolation, Color.FromArgb(255, 100, 100, 100));
                    wbmp.FillEllipseCentered(Cordist(BitConverter.ToInt32(CdP, 16), Lbitmap, Nbinterpolation), Cordist(BitConverter.ToInt32(CdP, 20), Hbitmap, Nbinterpolation), 2 * Nbinterpolation, 2 * Nbinterpolation, Color.FromArgb(255, 100,100,100));
                }

                // Each line takes four consecutive ints x1, y1, x2, y2, each multiplied by 100
                // before Cordist. All coordinates are scaled with Lbitmap, which equals the height
                // because the bitmap is square.
                if (tanCoor != null)
                {
                    // on marque les reperes convertis en coordonnées bitmap. Taille des reperes normalisee mais bitmap aggrandi
                    wbmp.DrawLineAa(Cordist(tanCoor[0] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[1] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[2] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[3] * 100, Lbitmap, Nbinterpolation), Color.FromArgb(255, 0, 200, 0), 1);
                    wbmp.DrawLineAa(Cordist(tanCoor[4] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[5] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[6] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[7] * 100, Lbitmap, Nbinterpolation), Color.FromArgb(255, 0, 200, 0), 1);
                    wbmp.DrawLineAa(Cordist(tanCoor[8] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[9] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[10] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[11] * 100, Lbitmap, Nbinterpolation), Color.FromArgb(255, 0, 200, 0), 1);
                    wbmp.DrawLineAa(Cordist(tanCoor[12] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[13] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[14] * 100, Lbitmap, Nbinterpolation), Cordist(tanCoor[15] * 100, Lbitmap, Nbinterpolation), Color.FromArgb(255, 0, 200, 0), 1);
                }


                    // Returning inside the using block still disposes the bitmap context before
                    // the caller receives the bitmap.
                    return wbmp;
            }
        }

        static Color ColorFromHrapide(double hue)
        {
            // Hue is reversed so that higher values land at the red end. As the input is a byte,
            // hue stays within 0–255 and Hi within 0–4. E.g. 255 becomes hue 0 (Hi 0, f 0), giving
            // red (255,0,0). 135 becomes hue 120, giving green (0,255,0). 0 becomes hue 255 (Hi 4,
            // f 0.25), giving (64,0,255), since Convert.ToByte rounds 63.75 up.
            hue = 255- hue;

            int Hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            byte alpha = 255;
            byte v = 255;
            byte p = 0;
            byte q = Convert.ToByte(255 * (1 - f));
            byte t = Convert.ToByte(255 * f);


            // The first FromArgb argument is alpha, so every colour is opaque and v is the fixed
            // 255 channel.
            if (Hi == 0) return Color.FromArgb(alpha,v,t, p);
            else if (Hi == 1) return Color.FromArgb(alpha,q,v, p);
            else if (Hi == 2) return Color.FromArgb(alpha,p,v, t);
            else if (Hi == 3) return Color.FromArgb(alpha,p, q, v);
            else if (Hi == 4) return Color.FromArgb(alpha,t, p, v);
            else return Color.FromArgb(alpha,v, p, q);
        }

        // determine les coordonnees bitmap par rapport a coordonnees normalisee d'inclinometre.
        // en fonction de la taille du bitmap
        private static int  Cordist(int valeursource, int LargeurDuBitmap, int nbinterpol)
        {
            // coeffcorrect stays 0 when nbinterpol is zero or negative.
            double coeffcorrect = 0;

            if(nbinterpol ==1) coeffcorrect = 0.001;
            if(nbinterpol ==2) coeffcorrect = 0.003;
            if(nbinterpol >2) coeffcorrect = 0.006;

            int largeurOrigine = 4000;

            double milieubitmap = (double) largeurOrigine / 2.0;

            // largeur d'origine : 50(inclinometre) + valeurauto(-2000 à 2000) : >0 
            // valeurbitmap = valeurnormalisee * largeurBitmap / largeur
            double bitmapLongueur = (double) (50 + valeursource) / (double) largeurOrigine * LargeurDuBitmap;

            //ajustement par rapport au milieu afin de tenir compte que le point (0,0) de l'inclinaison du bitmap est tout en bas à gauche
            int ajustebitmap = (int) ( bitmapLongueur - coeffcorrect * (milieubitmap - valeursource)); 

            // Worked example: valeursource 1000, width 300 and nbinterpol 2 give 1050/4000*300 =
            // 78.75. Subtracting 0.003*(2000-1000) = 3 leaves 75.75, truncated to 75. Small inputs
            // can yield negatives: valeursource 0, width 30 and nbinterpol 1 give 0.375 - 2 =
            // -1.625, truncated toward zero to -1.
            return ajustebitmap;
        }
    }
}
