/*
 * Reads the latest skeleton frame from a Kinect sensor, calibrates each wrist's reach on three
 * axes, then maps wrist positions to roughly -15..15 values that it passes to the main window.
 * Callers set the color, depth and skeleton frames and then call ProcessFrames, which handles the
 * first tracked skeleton and disposes the frames. Calibration begins once both wrists are level
 * with their shoulders. A 5-second timer then steps a phase counter through six phases that record
 * the lowest and highest X, Y and depth, and a seventh that stores the centres and ends
 * calibration. After that, each frame sends the mapped positions and activity flags and redraws
 * the skeleton image.
 */
using System;

using Microsoft.Kinect;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;

using System.Timers;

namespace BRARITOR
{
    class ProcessFrame
    {
        private ColorImageFrame videoFrame;
        private DepthImageFrame depthFrame;
        private SkeletonFrame skeletonFrame;
        private KinectSensor sensor;

        private bool LeftTrace, RightTrace;

        //calibration
        private bool calibrated, calibrating;
        /// <summary>
        /// Calibration phase, 0 to 6 while calibrating; only TimerEvent increments it, once per
        /// 5-second tick.
        /// </summary>
        private int counter;
        private MainWindow mainWindow;
        /// <summary>
        /// True once the current phase has taken its first sample; TimerEvent clears it so each
        /// phase starts from a fresh reading instead of keeping the previous phase's value.
        /// </summary>
        private bool insert;
        /// <summary>
        /// Per-wrist bounds in depth-image pixels for X and Y and in shifted depth for Z; the
        /// mapping later divides by max minus min.
        /// </summary>
        int lminx, lminy, lminz, rminx, rminy, rminz;
        int lmaxx, rmaxx, lmaxy, rmaxy, lmaxz, rmaxz;
        /// <summary>
        /// Midpoints of the calibrated ranges, drawn as red dots once calibration is done.
        /// </summary>
        int xlStart, ylStart, zlStart, xrStart, yrStart, zrStart;
        /// <summary>
        /// Latest mapped wrist positions, nominally -15..15.
        /// </summary>
        int lx, ly, lz, rx, ry, rz;
        System.Timers.Timer timer;
        /// <summary>
        /// calibrate is set when the calibration pose is seen and cleared when calibration
        /// finishes; LeftActive and RightActive go out with each send and choose the arm colours in
        /// DrawBone.
        /// </summary>
        bool LeftActive, RightActive, calibrate;
        /// <summary>
        /// Allocated on the first frame at that frame's skeleton array length and reused after
        /// that.
        /// </summary>
        Skeleton[] skeletons;

        public ProcessFrame(MainWindow window, KinectSensor sensor)
        {
            mainWindow = window;
            skeletons = null;
            this.sensor = sensor;
            
            LeftTrace = false;
            RightTrace = false;

            calibrated = false;
            calibrating = false;
            counter = 0;

            // The timer gets its interval and is started only when calibration begins; until then
            // it doesn't run.
            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(TimerEvent);
            timer.AutoReset = true;

            LeftActive = RightActive = false;

            calibrate = false;
            insert = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread, because no synchronizing object is set, so it can change
        /// counter and insert between two frames. Each tick moves calibration to the next phase;
        /// once calibration is done, AutoReset is turned off so the timer stops repeating.
        /// </summary>
        public void TimerEvent(object sender, ElapsedEventArgs e)
        {
            counter++;
            insert = false;
            if (calibrated) {
                timer.AutoReset = false;
            }
        }

        public void SetColorImageFrame(ColorImageFrame frame)
        {
           videoFrame = frame;
        }

        public void setDepthImageFrame(DepthImageFrame frame)
        {
            depthFrame = frame;
        }

        public void setSkeletonFrame(SkeletonFrame frame)
        {
            skeletonFrame = frame;
        }

        /// <summary>
        /// Only the skeleton path runs; the color overlay in ProcessVideoFrame is never called from
        /// here. The frames are disposed however that path returns, since the sensor delivers no
        /// new ones while too many are held.
        /// </summary>
        public void ProcessFrames()
        {
            try
            {
                ProcessSkeletonFrame();
            }
            finally
            {
                if (skeletonFrame != null) skeletonFrame.Dispose();
                if (videoFrame != null) videoFrame.Dispose();
                if (depthFrame != null) depthFrame.Dispose();
            }
        }

        /// <summary>
        /// For each depth pixel with a non-zero player index, finds the matching color pixel and
        /// overwrites a 2×2 block there, then copies the bytes into a bitmap for the window.
        /// </summary>
        private void ProcessVideoFrame()
        {
            if (depthFrame != null && videoFrame != null)
            {
                short[] depthDataArray = new short[depthFrame.PixelDataLength];
                depthFrame.CopyPixelDataTo(depthDataArray);

                byte[] pixelDataArray = new byte[videoFrame.PixelDataLength];
                videoFrame.CopyPixelDataTo(pixelDataArray);

                for (int j = 0; j < depthFrame.Height; j++)
                {
                for (int i = 0; i < depthFrame.Width; i++)
                {
                    // Get the player index for this pixel
                    byte player = (byte)(depthDataArray[i + j * depthFrame.Width] & DepthImageFrame.PlayerIndexBitmask);

                    // If the mapping throws, the point stays at (0,0) and the top-left corner is
                    // marked instead.
                    ColorImagePoint point = new ColorImagePoint();
                    try
                    {
                        point = depthFrame.MapToColorImagePoint(i, j, ColorImageFormat.RgbResolution640x480Fps30);
                    }
                    catch (InvalidOperationException){}

                    int x = point.X;
                    int y = point.Y;

                    // Clamping to Width-2 and Height-2 keeps the two-pixel-wide, two-row write
                    // inside the buffer.
                    x = Math.Max(0, Math.Min(x, videoFrame.Width - 2));
                    y = Math.Max(0, Math.Min(y, videoFrame.Height - 2));

                    // With four bytes per pixel, the eight bytes cover pixels x and x+1: the first
                    // byte of each pixel becomes 255 and the other three become 0, on rows y and
                    // y+1.
                    for (int z = 0; z < 8; z++)
                    {
                        if (player != 0)
                        {
                            if (z % 4 == 0)
                            {
                                pixelDataArray[(x + y * videoFrame.Width) * videoFrame.BytesPerPixel + z] = 255;
                                pixelDataArray[(x + (y + 1) * videoFrame.Width) * videoFrame.BytesPerPixel + z] = 255;
                            }
                            else
                            {
                                pixelDataArray[(x + y * videoFrame.Width) * videoFrame.BytesPerPixel + z] = 0;
                                pixelDataArray[(x + (y + 1) * videoFrame.Width) * videoFrame.BytesPerPixel + z] = 0;
                            }
                        }
                    }
                }
            }

                // Create the drawing area
                Bitmap colorBitmap = new Bitmap(videoFrame.Width,
                                                videoFrame.Height,
                                                System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                // Copy the image to the drawing area
                System.Drawing.Imaging.BitmapData bitmapData = colorBitmap.LockBits(new System.Drawing.Rectangle(0, 0, videoFrame.Width, videoFrame.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, colorBitmap.PixelFormat);
                System.IntPtr colorScan0 = bitmapData.Scan0;
                // The array is copied in as one block, which matches the bitmap's rows only when
                // each row is exactly Width*4 bytes.
                Marshal.Copy(pixelDataArray, 0, colorScan0, pixelDataArray.Length);
                colorBitmap.UnlockBits(bitmapData);

                mainWindow.SetColorImage(colorBitmap);
            }
        }

        /// <summary>
        /// Needs both a skeleton frame and a color frame, because the color frame's size sets the
        /// size of the skeleton image.
        /// </summary>
        private void ProcessSkeletonFrame()
        {
            if (skeletonFrame != null && videoFrame != null)
            {
                if (skeletons == null) skeletons = new Skeleton[skeletonFrame.SkeletonArrayLength];

                skeletonFrame.CopySkeletonDataTo(skeletons);

                foreach (Skeleton s in skeletons)
                {
                    if (s.TrackingState == SkeletonTrackingState.Tracked)
                    {
                        DepthImagePoint leftWrist, rightWrist;
                        DepthImagePoint leftShoulder, rightShoulder;
                        try
                        {
                            // Joints are mapped into 640×480 depth-image coordinates, so every
                            // calibration bound and centre below is in those pixels.
                            leftWrist = sensor.MapSkeletonPointToDepth(s.Joints[JointType.WristLeft].Position, DepthImageFormat.Resolution640x480Fps30);
                            rightWrist = sensor.MapSkeletonPointToDepth(s.Joints[JointType.WristRight].Position, DepthImageFormat.Resolution640x480Fps30);
                            leftShoulder = sensor.MapSkeletonPointToDepth(s.Joints[JointType.ShoulderLeft].Position, DepthImageFormat.Resolution640x480Fps30);
                            rightShoulder = sensor.MapSkeletonPointToDepth(s.Joints[JointType.ShoulderRight].Position, DepthImageFormat.Resolution640x480Fps30);
                        }
                        catch (NullReferenceException)
                        {
                            // A null frame here abandons the whole frame.
                            return;
                        }

                        // Calibration is triggered only before it has run, when each wrist is
                        // within 19 pixels vertically of its shoulder; for example, shoulder Y 200
                        // and wrist Y 215 qualify.
                        if ((!calibrated && !calibrating) && ((leftShoulder.Y > leftWrist.Y - 20 && leftShoulder.Y < leftWrist.Y + 20) && (rightShoulder.Y < rightWrist.Y + 20 && rightShoulder.Y > rightWrist.Y - 20)))
                        {
                            calibrate = true;
                        }
                        if (!calibrated && calibrate)
                        {
                            // The first calibrating frame seeds every bound with the current
                            // position and starts the 5-second timer, with counter still at 0.
                            if (!calibrating)
                            {
                                lminx = leftWrist.X;
                                lmaxx = lminx;
                                lminy = leftWrist.Y;
                                lmaxy = lminy;
                                // Depth is shifted right by the player-index bit width and cast to
                                // ushort; every depth reading in this method goes through the same
                                // conversion.
                                lminz = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                lmaxz = lminz;

                                rminx = rightWrist.X;
                                rmaxx = rminx;
                                rminy = rightWrist.Y;
                                rmaxy = rminy;
                                rminz = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                rmaxz = rminz;
                                timer.Interval = 5000;
                                timer.Enabled = true;
                                calibrating = true;
                                insert = false;
                            }
                            else
                            {
                                // Each phase follows one extreme per wrist until the next tick: 0
                                // lowest X, 1 highest X, 2 lowest Y, 3 highest Y, 4 lowest depth,
                                // 5 highest depth. The first frame of a phase replaces the seeded
                                // value because insert is false at that point.
                                if (counter == 0)
                                {
                                    mainWindow.SetKinectTextBox("min X\n");
                                    if (!insert)
                                    {
                                        lminx = leftWrist.X;
                                        rminx = rightWrist.X;
                                        insert = true;
                                    }
                                    else
                                    {
                                        if (leftWrist.X < lminx) lminx = leftWrist.X;
                                        if (rightWrist.X < rminx) rminx = rightWrist.X;
                                    }
                                }
                                else if (counter == 1)
                                {
                                    mainWindow.SetKinectTextBox("max X\n");
                                    if (!insert)
                                    {
                                        lmaxx = leftWrist.X;
                                        rmaxx = rightWrist.X;
                                        insert = true;
                                    }
                                    else
                                    {
                                        if (leftWrist.X > lmaxx) lmaxx = leftWrist.X;
                                        if (rightWrist.X > rmaxx) rmaxx = rightWrist.X;
                                    }
                                }
                                else if (counter == 2)
                                {
                                    mainWindow.SetKinectTextBox("max Y\n");
                                    if (!insert)
                                    {
                                        lminy = leftWrist.Y;
                                        rminy = rightWrist.Y;
                                        insert = true;
                                    }
                                    else
                                    {
                                        if (leftWrist.Y < lminy) lminy = leftWrist.Y;
                                        if (rightWrist.Y < rminy) rminy = rightWrist.Y;
                                    }
                                }
                                else if (counter == 3)
                                {
                                    mainWindow.SetKinectTextBox("min Y\n");
                                    if (!insert)
                                    {
                                        lmaxy = leftWrist.Y;
                                        rmaxy = rightWrist.Y;
                                        insert = true;
                                    }
                                    else
                                    {
                                        if (leftWrist.Y > lmaxy) lmaxy = leftWrist.Y;
                                        if (rightWrist.Y > rmaxy) rmaxy = rightWrist.Y;
                                    }
                                }
                                else if (counter == 4)
                                {
                                    mainWindow.SetKinectTextBox("max Z\n");
                                    if (!insert)
                                    {
                                        insert = true;
                                        lminz = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                        rminz = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                    }
                                    else
                                    {
                                        if ((ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth) < lminz) lminz = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                        if ((ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth) < rminz) rminz = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                    }
                                }
                                else if (counter == 5)
                                {
                                    mainWindow.SetKinectTextBox("min Z\n");
                                    if (!insert)
                                    {
                                        insert = true;
                                        lmaxz = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                        rmaxz = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                    }
                                    else
                                    {
                                        if ((ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth) > lmaxz) lmaxz = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                        if ((ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth) > rmaxz) rmaxz = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                                    }
                                }
                                else if (counter == 6)
                                {
                                    // Phase 6 stores the midpoint of each range; lminx 200 and
                                    // lmaxx 400 give 300.
                                    xlStart = (lminx + lmaxx) / 2;
                                    xrStart = (rminx + rmaxx) / 2;
                                    ylStart = (lminy + lmaxy) / 2;
                                    yrStart = (rminy + rmaxy) / 2;
                                    zlStart = (lminz + lmaxz) / 2;
                                    zrStart = (rminz + rmaxz) / 2;
                                    // A wrist held still through a step leaves a pair equal; one
                                    // more at the top keeps the mapping below from dividing by 0.
                                    if (lmaxx == lminx) lmaxx++;
                                    if (lmaxy == lminy) lmaxy++;
                                    if (lmaxz == lminz) lmaxz++;
                                    if (rmaxx == rminx) rmaxx++;
                                    if (rmaxy == rminy) rmaxy++;
                                    if (rmaxz == rminz) rmaxz++;

                                    // Setting calibrated and clearing calibrate ends calibration
                                    // for good, since the trigger above fires only while not
                                    // calibrated.
                                    calibrated = true;
                                    calibrate = false;
                                }
                            }
                        }
                        else if (calibrated && !calibrate)
                        {
                            int depthL = (ushort)(leftWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);
                            int depthR = (ushort)(rightWrist.Depth >> DepthImageFrame.PlayerIndexBitmaskWidth);

                            // Maps the calibrated range onto -15..15: with lminx 200 and lmaxx
                            // 400, X 300 gives 30*100/200-15 = 0. Outside the range the values go
                            // past ±15.
                            lx = (30 * (leftWrist.X - lminx)) / (lmaxx - lminx) - 15;
                            ly = (30 * (leftWrist.Y - lminy)) / (lmaxy - lminy) - 15;
                            lz = (30 * (depthL - lminz)) / (lmaxz - lminz) - 15;
                            rx = (30 * (rightWrist.X - rminx)) / (rmaxx - rminx) - 15;
                            ry = (30 * (rightWrist.Y - rminy)) / (rmaxy - rminy) - 15;
                            rz = (30 * (depthR - rminz)) / (rmaxz - rminz) - 15;

                           
                            // While either hand is active, a left mapped depth below -12 turns
                            // both hands off; with a 300-unit depth range, that means a depth less
                            // than lminz + 30.
                            if (LeftActive || RightActive)
                            {
                                if (lz < -12)
                                {
                                    LeftActive = RightActive = false;
                                }
                            }
                            // An inactive hand becomes active only after it returns to the neutral
                            // zone around its calibrated centre.
                            if (!LeftActive)
                            {
                                if (InNeutralZone(lx, ly, lz)) LeftActive = true;
                            }
                            if (!RightActive)
                            {
                                if (InNeutralZone(rx, ry, rz)) RightActive = true;
                            }

                            // Values and flags are sent on every calibrated frame, whether or not
                            // either hand is active.
                            mainWindow.SendToBubbleBee(LeftActive, RightActive, lx, ly, lz, rx, ry, rz);
                        }

                        // The skeleton image is redrawn on every frame, both during and after
                        // calibration.
                        mainWindow.SetSkeleton(DrawSkeleton(s));

                        // depthFrame isn't checked for null here, so the catch covers that case.
                        try
                        {
                            skeletonFrame.Dispose();
                            videoFrame.Dispose();
                            depthFrame.Dispose();
                        }
                        catch (NullReferenceException) { }
                        // Returning stops the loop after the first tracked skeleton.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// True only when all three values lie strictly between -5 and 5.
        /// </summary>
        private bool InNeutralZone(int x, int y, int z)
        {
            if (x < 5 && x > -5)
            {
                if (y < 5 && y > -5)
                {
                    if (z < 5 && z > -5)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Draws the bones on a blank image the size of the color frame; if the bitmap can't be
        /// created, null is returned and passed on to SetSkeleton.
        /// </summary>
        private Bitmap DrawSkeleton(Skeleton s)
        {
            Bitmap image;
            Graphics drawingArea;
            try
            {
                image = new Bitmap(videoFrame.Width, videoFrame.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                drawingArea = Graphics.FromImage(image);
            }
            catch (ArgumentException)
            {
                return null;
            }
            DrawBone(drawingArea, s, JointType.Head, JointType.ShoulderCenter);
            DrawBone(drawingArea, s, JointType.ShoulderCenter, JointType.ShoulderLeft);
            DrawBone(drawingArea, s, JointType.ShoulderLeft, JointType.ElbowLeft);
            DrawBone(drawingArea, s, JointType.ElbowLeft, JointType.WristLeft);
            DrawBone(drawingArea, s, JointType.WristLeft, JointType.HandLeft);
            DrawBone(drawingArea, s, JointType.ShoulderCenter, JointType.ShoulderRight);
            DrawBone(drawingArea, s, JointType.ShoulderRight, JointType.ElbowRight);
            DrawBone(drawingArea, s, JointType.ElbowRight, JointType.WristRight);
            DrawBone(drawingArea, s, JointType.WristRight, JointType.HandRight);
            DrawBone(drawingArea, s, JointType.ShoulderCenter, JointType.Spine);
            DrawBone(drawingArea, s, JointType.Spine, JointType.HipCenter);
            DrawBone(drawingArea, s, JointType.HipCenter, JointType.HipLeft);
            DrawBone(drawingArea, s, JointType.HipLeft, JointType.KneeLeft);
            DrawBone(drawingArea, s, JointType.KneeLeft, JointType.AnkleLeft);
            DrawBone(drawingArea, s, JointType.AnkleLeft, JointType.FootLeft);
            DrawBone(drawingArea, s, JointType.HipCenter, JointType.HipRight);
            DrawBone(drawingArea, s, JointType.HipRight, JointType.KneeRight);
            DrawBone(drawingArea, s, JointType.KneeRight, JointType.AnkleRight);
            DrawBone(drawingArea, s, JointType.AnkleRight, JointType.FootRight);
            // Red dots mark each wrist's calibrated centre.
            if (calibrated)
            {
              DrawPoint(drawingArea, xlStart, ylStart);
              DrawPoint(drawingArea, xrStart, yrStart);
            }

            drawingArea.Dispose();
            return image;
        }

        private void DrawPoint(Graphics g, int x, int y)
        {
            g.FillEllipse(Brushes.Red, (x-7), (y-7), 14, 14);
        }

        /// <summary>
        /// Maps both joints into 640×480 color coordinates, draws the bone 6 pixels wide and puts
        /// orange 10-pixel dots on both ends. The elbow–wrist and wrist–hand bones of an active
        /// hand are white; all other bones are blue.
        /// </summary>
        private void DrawBone(Graphics g, Skeleton s, JointType Joint1, JointType Joint2)
        {
            ColorImageFormat format = ColorImageFormat.RgbResolution640x480Fps30;
            ColorImagePoint P1 = sensor.MapSkeletonPointToColor(s.Joints[Joint1].Position, format);
            ColorImagePoint P2 = sensor.MapSkeletonPointToColor(s.Joints[Joint2].Position, format);

            if ((LeftActive && (Joint1 == JointType.ElbowLeft || Joint1 == JointType.WristLeft)) || (RightActive && (Joint1 == JointType.WristRight || Joint1 == JointType.ElbowRight)))
            {
                using (Pen pen = new Pen(Color.White, 6)) g.DrawLine(pen, new System.Drawing.Point(P1.X, P1.Y),new System.Drawing.Point(P2.X, P2.Y));
            }
            else
            {
                using (Pen pen = new Pen(Color.Blue, 6)) g.DrawLine(pen, new System.Drawing.Point(P1.X, P1.Y), new System.Drawing.Point(P2.X, P2.Y));
            }
            g.FillEllipse(Brushes.Orange, P1.X - 5, P1.Y - 5, 10, 10);
            g.FillEllipse(Brushes.Orange, P2.X - 5, P2.Y - 5, 10, 10);
        }
    }
}
