namespace SOLNOTEC.BaseClass
{
	using System;
	using System.Linq;
	using Crestron.SimplSharp;

	/// <summary>
	/// SOLNOTECLightMode is the different colour modes used by light devices 
	/// </summary>
	public enum SOLNOTECLightMode
    {
        /// <summary>
        /// hsv
        /// </summary>
        hsv,
        /// <summary>
        /// rgb
        /// </summary>
        rgb,
        /// <summary>
        /// cct
        /// </summary>
        cct
    };

    /// <summary>
    /// SOLNOTECLightDevice is the main light device 
    /// </summary>
    public class SOLNOTECLightDevice : SOLNOTECSwitchDevice
    {
        // ctor
        /// <summary>
        /// SOLNOTECLightDevice constructor
        /// </summary>
        public SOLNOTECLightDevice()
        {
            // nop
        }

        private SOLNOTECLightMode _Mode;
        /// <summary>
        /// gets and sets the Mode
        /// </summary>
        public SOLNOTECLightMode Mode
        {
            get
            {
                return this._Mode;
            }
            set
            {
                this._Mode = value;
            }
        }

        private bool _isColor;
        /// <summary>
        /// gets and sets the isColor
        /// </summary>
        public bool isColor
        {
            get
            {
                return this._isColor;
            }
            set
            {
                this._isColor = value;
            }
        }

        private bool _isCCT;
        /// <summary>
        /// gets and sets the isCCT
        /// </summary>
        public bool isCCT
        {
            get
            {
                return this._isCCT;
            }
            set
            {
                this._isCCT = value;
            }
        }

        private bool _hasCCTRamp;
        /// <summary>
        /// gets and sets the hasCCTRamp
        /// </summary>
        public bool hasCCTRamp
        {
            get
            {
                return this._hasCCTRamp;
            }
            set
            {
                this._hasCCTRamp = value;
            }
        }

        private bool _hasWarmDim;
        /// <summary>
        /// gets and sets the hasWarmDim
        /// </summary>
        public bool hasWarmDim
        {
            get
            {
                return this._hasWarmDim;
            }
            set
            {
                this._hasWarmDim = value;
            }
        }

        private bool _warmDim;
        /// <summary>
        /// gets and sets the warmDim
        /// </summary>
        public bool warmDim
        {
            get
            {
                return this._warmDim;
            }
            set
            {
                this._warmDim = value;
            }
        }

        private double _H;
        /// <summary>
        /// gets and sets the H
        /// </summary>
        public double H
        {
            get
            {
                return this._H;
            }
            set
            {
                this._H = value;
                this.Mode = SOLNOTECLightMode.hsv;
            }
        }

        private double _S = 1.0;
        /// <summary>
        /// gets and sets the S
        /// </summary>
        public double S
        {
            get
            {
                return this._S;
            }
            set
            {
                this._S = value;
                this.Mode = SOLNOTECLightMode.hsv;
            }
        }

        private int _T = 3000;
        /// <summary>
        /// gets and sets the T
        /// </summary>
        public int T
        {
            get
            {
                return this._T;
            }
            set
            {
                this._T = value;
                this.Mode = SOLNOTECLightMode.cct;
            }
        }


        private SOLNOTECScale _HScale = new SOLNOTECScale { deviceMax = 360.00 };
        /// <summary>
        /// gets and sets the HScale
        /// </summary>
        public SOLNOTECScale HScale
        {
            get
            {
                return this._HScale;
            }
            set
            {
                this._HScale = value;
            }
        }

        private SOLNOTECScale _SScale = new SOLNOTECScale();
        /// <summary>
        /// gets and sets the SScale
        /// </summary>
        public SOLNOTECScale SScale
        {
            get
            {
                return this._SScale;
            }
            set
            {
                this._SScale = value;
            }
        }

        /// <summary>
        /// gets and sets the colour temperature range
        /// </summary>
        public SOLNOTECRange cct { get; set; } = new SOLNOTECRange { min = 1700, max = 7000 };

        private Int16 _R;
        /// <summary>
        /// gets and sets the R
        /// </summary>
        public Int16 R
        {
            get
            {
                return this._R;
            }
            set
            {
                this._R = value;
            }
        }
        private Int16 _G;
        /// <summary>
        /// gets and sets the G
        /// </summary>
        public Int16 G
        {
            get
            {
                return this._G;
            }
            set
            {
                this._G = value;
            }
        }
        private Int16 _B;
        /// <summary>
        /// gets and sets the B
        /// </summary>
        public Int16 B
        {
            get
            {
                return this._B;
            }
            set
            {
                this._B = value;
            }
        }
        private Int16 _W;
        /// <summary>
        /// gets and sets the W
        /// </summary>
        public Int16 W
        {
            get
            {
                return this._W;
            }
            set
            {
                this._W = value;
            }
        }

        /// <summary>
        /// Gets the lighting category of this device
        /// </summary>
        public SOLNOTECLightCat LightCategory
        {
            get
            {
                if (isColor == true)
                    if (isCCT == false)
                        return SOLNOTECLightCat.colorHSV;
                    else
                        return SOLNOTECLightCat.colorHSVTunable;
                else
                    if (isDimmable == true)
                        if (isCCT == false)
                            return SOLNOTECLightCat.dimmable;
                        else
                            return SOLNOTECLightCat.dimmableTunable;
                    else
                        return SOLNOTECLightCat.switched;
            }
        }
        /// <summary>
        /// Sets H to real value. The fade value is used if the light device supports it.
        /// </summary>
        /// <param name="h">the hue setting</param>
        /// <param name="fade">the fade time</param>
        public void setH(double h, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setH(h={1}, fade={2})", this.Name, h, fade));
            this.H = h;
            this.TT = fade;
            setH();
        }

        /// <summary>
        /// Sets S to real value. The fade value is used if the light device supports it.
        /// </summary>
        /// <param name="s">the saturation</param>
        /// <param name="fade">the fade time</param>
        public void setS(double s, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setS(s={1}, fade={2})", this.Name, s, fade));
            this.S = s;
            this.TT = fade;
            setS();
        }

        /// <summary>
        /// Sets T to real value. The fade value is used if the light device supports it.
        /// </summary>
        /// <param name="t">the temperature value</param>
        /// <param name="fade">the fade time</param>
        public void setT(int t, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setT(id={1}, fade={2})", this.Name, t, fade));
            this.T = t;
            this.TT = fade;
            setT();
        }

        /// <summary>
        /// Sets HSV to real values. The fade value is used if the light device supports it.
        /// </summary>
        /// <param name="h">the hue</param>
        /// <param name="s">the saturation</param>
        /// <param name="i">the intensity</param>
        /// <param name="fade">the fade</param>
        public void setHSV(double h, double s, double i, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setHSV(h={1}, s={2}, i={3}, transition={4})", this.Name, h, s, i, fade));
            this.H = h;
            this.S = s;
            this.I = i;
            this.TT = fade;
            setHSV();
        }

        /// <summary>
        /// Sets TV to real values. The fade value is used if the light device supports it.
        /// </summary>
        /// <param name="t">the temperature value</param>
        /// <param name="i">the intensity</param>
        /// <param name="fade">the fade</param>
        public void setTV(int t, double i, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setTV(t={1}, i={2}, transition={3})", this.Name, t, i, fade));
            this.T = t;
            this.I = i;
            this.TT = fade;
            setTV();
        }

        /// <summary>
        /// Sets RGB to a specific values. Fade is used if it is supported.
        /// </summary>
        /// <param name="r">the red</param>
        /// <param name="g">the green</param>
        /// <param name="b">the blue</param>
        /// <param name="fade">the fade</param>
        public void setRGB(Int16 r, Int16 g, Int16 b, Int64 fade)
        {
            if (this.onConsole != null)
                this.onConsole(String.Format("SOLNOTECLightDevice (id={0}).setRGB(r={1}, g={2}, b={3}, transition={4})", this.Name, r, g, b, fade));
            this.R = r;
            this.G = g;
            this.B = b;
            this.TT = fade;
            setRGB();
        }

        /// <summary>
        /// Performs implementation specific H setting
        /// </summary>
        public virtual void setH()
        {
            // nop
        }

        /// <summary>
        /// Performs implementation specific S setting
        /// </summary>
        public virtual void setS()
        {
            // nop
        }

        /// <summary>
        /// Performs implementation specific T setting
        /// </summary>
        public virtual void setT()
        {
            // nop
        }

        /// <summary>
        /// Performs implementation specific HSV setting
        /// </summary>
        public virtual void setHSV()
        {
            // nop
        }

        /// <summary>
        /// Performs implementation specific TV setting
        /// </summary>
        public virtual void setTV()
        {
            // nop
        }

        /// <summary>
        /// Performs implementation specific RGB setting
        /// </summary>
        public virtual void setRGB()
        {
            // nop
        }

        /// <summary>
        /// Sets CCT tuning to up
        /// </summary>
        public virtual void setCCTUp()
        {
            // nop
        }

        /// <summary>
        /// Sets CCT tuning to down
        /// </summary>
        public virtual void setCCTDown()
        {
            // nop
        }

        /// <summary>
        /// Stops CCT changing
        /// </summary>
        public virtual void setCCTStop()
        {
            // nop
        }

        /// <summary>
        /// Sets warm dim on or off
        /// </summary>
        /// <param name="on">if true, warm dimming is switched on</param>
        public virtual void setWarmDim(bool on)
        {
            // nop
        }

        // static utilities

        /// <summary>
        /// Utility to calculate RGB from HSV
        /// </summary>
        /// <param name="light">the light device</param>
        /// <remarks>H normalized to 0-1, RGB normalized to 0 - 255</remarks>
        public static void HSVtoRGB(SOLNOTECLightDevice light)
        {
            if (light.onConsole != null)
                light.onConsole(String.Format("{0} HSVtoRGB()", light.Name));

            double H = (light.H * 360.00) % 360.00; // in degrees
            double C = light.I * light.S;
            double x = C * (1.00 - Math.Abs((H / 60.00) % 2.00 - 1.00));
            double M = light.I - C;

            double R1, G1, B1;

            if (H < 60.00)
            {
                R1 = C; G1 = x; B1 = 0.00;
            }
            else
            {
                if (H < 120.00)
                {
                    R1 = x; G1 = C; B1 = 0.00;
                }
                else
                {
                    if (H < 180.00)
                    {
                        R1 = 0.00; G1 = C; B1 = x;
                    }
                    else
                    {
                        if (H < 240.00)
                        {
                            R1 = 0.00; G1 = x; B1 = C;
                        }
                        else
                        {
                            if (H < 300.00)
                            {
                                R1 = x; G1 = 0.00; B1 = C;
                            }
                            else
                            {
                                R1 = C; G1 = 0.00; B1 = x;
                            }
                        }
                    }
                }
            }

            light.R = (Int16)Math.Round((R1 + M) * 255.0);
            light.G = (Int16)Math.Round((G1 + M) * 255.0);
            light.B = (Int16)Math.Round((B1 + M) * 255.0);
        }

        /// <summary>
        /// Converts RGB (range 0-255) to HSV (range 0-1)
        /// </summary>
        /// <param name="light">is the light device</param>
        public static void RGBtoHSV(SOLNOTECLightDevice light)
        {
            if (light.onConsole != null)
                light.onConsole(String.Format("{0} RGBtoHSV()", light.Name));

            double H, S;

            //Convert the RGB to a scale of 0.0 - 1.0
            double R1 = light.R / 255.0;
            double G1 = light.G / 255.0;
            double B1 = light.B / 255.0;

            //Calculate the Maximum and Minimum of the RGB values
            double Max = Math.Max(R1, Math.Max(G1, B1));//Determine Highest Value
            double Min = Math.Min(R1, Math.Min(G1, B1));//Determine Lowest Value

            //Calculate Hue In Degrees...
            double Delta = Max - Min;
            H = 0.00;

            if (Delta != 0.00)
            {
                if (Max == R1)
                {
                    H = 60.00 * (((G1 - B1) / Delta) % 6.00);
                }
                else
                {
                    if (Max == G1)
                        H = 60.00 * (((B1 - R1) / Delta) + 2.00);
                    else
                        H = 60.00 * (((R1 - G1) / Delta) + 4.00);
                }
            }
            if (H < 0.00) H = H + 360.00;

            //Calculate Saturation
            if (Delta != 0.00)
                S = Delta / Max;
            else
                S = 0.00;

            // finally store the values
            if (Delta != 0.00)
                light.H = H / 360.00;
            if (Max != 0.00)
                light.S = S;
            light.I = Max;
        }

        /// <summary>
        /// Utility to extract RGB from a given long. Normally you'd mask it off with something like 0xRRGGBB.
        /// </summary>
        /// <param name="light">the light device</param>
        /// <param name="color">the raw value</param>
        public static void extractRGB(SOLNOTECLightDevice light, Int64 color)
        {
            if (light.onConsole != null)
                light.onConsole(String.Format("{0} extractRGB(color = {1})", light.Name, color));

            light.R = (Int16)((color & 0xff0000) >> 16);
            light.G = (Int16)((color & 0x00ff00) >> 8);
            light.B = (Int16)((color & 0x0000ff));
        }

        /// <summary>
        /// Utility to combine RGB from the current light settings into a single long (0xRRGGBB)
        /// </summary>
        /// <param name="light">the light device</param>
        public static Int64 createRGB(SOLNOTECLightDevice light)
        {
            if (light.onConsole != null)
                light.onConsole(String.Format("{0} createRGB()", light.Name));

            return ((Int64)light.R << 16) + (light.G << 8) + light.B;
        }

    }
}
