/*
 * Turns two hands' positions into seven signed channel values, draws them on a diagram and sends
 * them as one bit string. SendToROV clears the shared T array, buckets each coordinate with Scale,
 * mixes left- and right-hand input into the first six channels and clamps them to ±15. It then
 * calls DrawLines while the values are still in mixing order. After that it negates and reorders
 * three channels and encodes each channel as a 3-bit prefix from Ts followed by a 5-bit
 * sign-magnitude value from GetBitsFromInt. The 56-character string and its per-channel breakdown
 * go to the main window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace BRARITOR
{
    class BubbleBee
    {
        SerialPort port;
        Bitmap Image;
        PictureBox pictureBox;
        MainWindow mainWindow;
        /// <summary>
        /// Fixed 3-bit prefixes, one per channel, that begin each 8-bit group of the message.
        /// </summary>
        String[] Ts;
        /// <summary>
        /// Seven channel values, rebuilt on each SendToROV call; only indices 0 to 5 receive hand
        /// input, so index 6 is sent as zero.
        /// </summary>
        int[] T;
        int xstep; int ystep; int zstep;
        Microsoft.Kinect.DepthImagePoint leftStart, rightStart;

        public BubbleBee(SerialPort port, PictureBox pbox, MainWindow mainWindow)
        {
            this.port = port;
            this.pictureBox = pbox;
            this.mainWindow = mainWindow;
            // Base diagram that DrawLines clones for each redraw; a clone is shown right away so
            // the image box has content before the first update.
            this.Image = new Bitmap ("X2.bmp");
            mainWindow.SetROVImageBox((Bitmap)Image.Clone());

            T = new int[7];
            Ts = new String[7];

            Ts[0] = "001";
            Ts[1] = "010";
            Ts[2] = "011";
            Ts[3] = "100";
            Ts[4] = "101";
            Ts[5] = "110";
            Ts[6] = "111";
           
            
            

            try
            {
                port.Open();
                // Seven 8-bit groups, each a prefix from Ts followed by 00000, which is what
                // GetBitsFromInt gives for 0, so every channel starts at zero; the hex line below
                // lists the same bytes.
                mainWindow.SendToRov("00100000010000000110000010000000101000001100000011100000");
                port.Close();
                mainWindow.SetSendingTextBox("T1=00100000\nT2=01000000\nT3=01100000\nT4=10000000\nT5=10100000\nT6=11000000\nSVJETLA=11100000" + "\n\n" + "20 40 60 80 A0 C0 E0" + "\n");
            }
            catch (System.IO.IOException)
            {
                // An IOException from opening the port or sending is reported as a missing port
                // name.
                mainWindow.SetSendingTextBox("The port '" + port.PortName + "' does not exist");
            }
        }

        public void SendToROV(bool left, bool right, int lx, int ly, int lz, int rx, int ry, int rz)
        {
            // T is shared across calls, so every channel is cleared before the sums below add into
            // it.
            for(int x = 0; x < 7; x++) T[x] = 0;

            //string for the terminal TextBox
            string leftInfo = "x: "+lx+" y: "+(-ly)+" z: "+(-lz)+"\n";
            // Both strings use the unscaled input, with y and z sign-flipped for display only.
            string rightInfo = "x: " + rx + " y: " + (-ry) + " z: " + (-rz) + "\n";

            lx = Scale(lx);
            ly = Scale(ly);
            lz = Scale(lz);

            // A hand that isn't active contributes nothing; its values are zeroed after scaling.
            if (!left)
            {
                lx = ly = lz = 0;
            }

            // Left x drives channels 0–3 in opposite-signed pairs, and left y pushes channels 4
            // and 5 in opposite directions; lx 10 and ly -5 give T = -10, -10, 10, 10, 5, -5.
            T[0] += -lx;
            T[1] += -lx;
            T[2] += lx;
            T[3] += lx;
            T[4] += -ly;
            T[5] += ly;

            rx = Scale(rx);
            ry = Scale(ry);
            rz = Scale(rz);

            if (!right)
            {
                rx = ry = rz = 0;
            }

            // Right x splits channels 0–3 into opposing pairs and right z adds equally to all
            // four; rx 5 and rz 10 add 5, 15, 15, 5.
            T[0] += (-rx + rz);
            T[1] += (rx + rz);
            T[2] += (rx + rz);
            T[3] += (-rx + rz);

            // Right y steers channels 4 and 5 only while the left hand is inactive, so the two
            // sources never add together there; ry 10 lowers both by 10.
            if (!left)
            {
                T[4] += -ry;
                T[5] += -ry;
            }

            // Sums can pass ±15 (lx -15, rx -15 and rz 15 put 45 in channel 0), so each channel is
            // clamped to the range a 4-bit magnitude in GetBitsFromInt can hold.
            for (int i = 0; i < 7; i++)
            {
                 if (T[i] < -15) T[i] = -15;
                 if (T[i] > 15) T[i] = 15;
            }

            mainWindow.SetKinectTextBox("Left Hand: " + leftInfo + "Right Hand: " + rightInfo);

            // The diagram is drawn before the reordering below, so DrawLines sees the channels in
            // mixing order.
            DrawLines();


            // Negates channels 1 and 2 and rotates 1, 2, 3 into sending order: new T[1] = -old
            // T[2], new T[2] = old T[3], new T[3] = -old T[1]; values 1, 2, 3 become -2, 3, -1.
            T[1] = -T[1];T[2] = -T[2];
            int tmp = T[2];
            T[2] = T[3];
            T[3] = T[1];
            T[1] = tmp;

            string msg = "";
            // Each channel adds 3 prefix bits and 5 value bits, for 56 characters in all, the
            // length SeperateBytes slices.
            for (int i = 0; i < 7; i++)
                msg += Ts[i] + GetBitsFromInt(T[i]);

            if(msg.Length > 0)
            {
                mainWindow.SendToRov(msg);
                mainWindow.SetSendingTextBox(SeperateBytes(msg));
                }
                
            }

        /// <summary>
        /// Rounds toward zero to a multiple of 5, capped at ±15, with -4..4 as a dead band: 7 gives
        /// 5, -12 gives -10, 40 gives 15.
        /// </summary>
        private int Scale(int x)
        {
            if (x > -5 && x < 5)
            {
                return 0;
            }
            else if (x <= -5 && x > -10)
            {
                return -5;
            }
            else if (x <= -10 && x > -15)
            {
                return -10;
            }
            else if (x <= -15)
            {
                return -15;
            }
            else if (x >= 5 && x < 10)
            {
                return 5;
            }
            else if (x >= 10 && x < 15)
            {
                return 10;
            }
            else if (x >= 15)
            {
                return 15;
            }
            else
            {
                return 0;
            }
        }
        

        /// <summary>
        /// Four blue lines from fixed points show channels 0–3 along diagonals at 4 pixels per
        /// unit; channel 0 at 5 runs from (136,133) to (116,153).
        /// </summary>
        private void DrawLines()
        {
            // Drawing on a clone leaves the base image unmarked for the next call.
            Bitmap diagram =(Bitmap)Image.Clone();
            Graphics g = Graphics.FromImage(diagram);
            Pen p = new Pen(Color.Blue, 4);
            g.DrawLine(p, new System.Drawing.Point(136, 133), new System.Drawing.Point(136 - 4 * T[0], 133 + 4 * T[0]));
            g.DrawLine(p, new System.Drawing.Point(136, 384), new System.Drawing.Point(136 + 4 * T[1], 384 + 4 * T[1]));
            g.DrawLine(p, new System.Drawing.Point(282, 133), new System.Drawing.Point(282 + 4 * T[2], 133 + 4 * T[2]));
            g.DrawLine(p, new System.Drawing.Point(282, 384), new System.Drawing.Point(282 - 4 * T[3], 384 + 4 * T[3]));

            p.Color = Color.LimeGreen;

            // The green resultant from the centre (210,258), at 3 pixels per unit, adds the four
            // channels with the same signs as their lines' diagonal directions.
            int x = -T[0] + T[1] + T[2] - T[3];
            int y = T[0] + T[1] + T[2] + T[3];

            g.DrawLine(p, new System.Drawing.Point(210, 258), new System.Drawing.Point(210 + 3 * x, 258 + 3 * y));

            // Channel 4 is the left half of a circle (start 90°, sweep 180°) around the centre,
            // with a radius of 9 pixels per unit: solid yellow when positive, dashed dark blue
            // when negative; T[4] of 5 gives a 90-pixel square at (165,213).
            if (T[4] > 0)
            {
                p.Color = Color.Yellow;
                g.DrawArc(p, new Rectangle(210 - 9 * T[4], 258 - 9 * T[4], 18 * T[4], 18 * T[4]), 90, 180);
            }
            else if (T[4] < 0)
            {
                int abs = -T[4];
                float[] dashValues = { 2, 2 };
                p.Color = Color.DarkBlue;
                p.DashPattern = dashValues;
                g.DrawArc(p, new Rectangle(210 - 9 * abs, 258 - 9 * abs, 18 * abs, 18 * abs), 90, 180);
            }

            // Channel 5 draws the right half of the same circle, starting at 270°.
            if (T[5] > 0)
            {
                p.Color = Color.Yellow;
                // The pen may still carry channel 4's short dashes, so a 1500-unit dash with a
                // 1-unit gap serves as a solid line.
                float[] dashValues = { 1500, 1 };
                p.DashPattern = dashValues;
                g.DrawArc(p, new Rectangle(210 - 9 * T[5], 258 - 9 * T[5], 18 * T[5], 18 * T[5]), 270, 180);
            }
            else if (T[5] < 0)
            {
                int abs = -T[5];
                float[] dashValues = { 2, 2 };
                p.Color = Color.DarkBlue;
                p.DashPattern = dashValues;
                g.DrawArc(p, new Rectangle(210 - 9 * abs, 258 - 9 * abs, 18 * abs, 18 * abs), 270, 180);
            }
            p.Dispose();
            g.Dispose();
            mainWindow.SetROVImageBox(diagram);
        }

        /// <summary>
        /// Splits the 56-character message into labelled 8-character groups, one per line; a
        /// shorter string makes Substring throw.
        /// </summary>
        private string SeperateBytes(string bytes)
        {
            string newString = "T1=";
            newString += bytes.Substring(0, 8);
            newString += "\n";
            newString += "T2=";
            newString += bytes.Substring(8, 8);
            newString += "\n";
            newString += "T3=";
            newString += bytes.Substring(16, 8);
            newString += "\n";
            newString += "T4=";
            newString += bytes.Substring(24, 8);
            newString += "\n";
            newString += "T5=";
            newString += bytes.Substring(32, 8);
            newString += "\n";
            newString += "T6=";
            newString += bytes.Substring(40, 8);
            newString += "\n";
            newString += "SVJETLA=";
            newString += bytes.Substring(48, 8);
            newString += "\n";
            return newString;
        }

        /// <summary>
        /// Sign-magnitude in 5 characters: a sign bit, then the binary magnitude, padded with zeros
        /// inserted after the sign. -5 gives "1"+"101", padded to "10101"; 15 gives "01111"; 0
        /// gives "00000". The clamp in SendToROV keeps magnitudes within 4 bits.
        /// </summary>
        private string GetBitsFromInt(int x)
        {
            string bits;
            if (x >= 0)
            {
                bits = "0";
            }
            else
            {
                bits = "1";
                x = -x;
            }
            bits += System.Convert.ToString(x, 2);
            while (bits.Length < 5)
            {
                bits = bits.Insert(1, "0");
            }
            return bits;
        }

        public void SetSteps(int x, int y, int z)
        {
            this.xstep = x;
            this.ystep = y;
            this.zstep = z;
        }

        public void SetStartPosition(Microsoft.Kinect.DepthImagePoint lStart, Microsoft.Kinect.DepthImagePoint rStart)
        {
            leftStart = lStart;
            rightStart = rStart;
        }
    }

}
