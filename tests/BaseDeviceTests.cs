using SOLNOTEC.BaseClass;
using Xunit;

namespace SOLNOTEC.Tests
{
    // Job 9: light colour conversions and the HVAC, generator and intercom models.
    public class BaseDeviceTests
    {
        /// <summary>
        /// Each row is a hue at a multiple of a sixth of a turn with its fully saturated,
        /// full-intensity colour; for example, 1/6 is 60°, which gives red plus green, (255, 255,
        /// 0).
        /// </summary>
        [Theory]
        [InlineData(0.0, 255, 0, 0)]
        [InlineData(1.0 / 6, 255, 255, 0)]
        [InlineData(1.0 / 3, 0, 255, 0)]
        [InlineData(0.5, 0, 255, 255)]
        [InlineData(2.0 / 3, 0, 0, 255)]
        [InlineData(5.0 / 6, 255, 0, 255)]
        public void HsvAndRgbConvertBothWays(double h, int r, int g, int b)
        {
            var light = new SOLNOTECLightDevice { H = h, S = 1.0, I = 1.0 };
            SOLNOTECLightDevice.HSVtoRGB(light);
            // The int casts give both tuples the same element types, so Assert.Equal compares
            // their values.
            Assert.Equal((r, g, b), ((int)light.R, (int)light.G, (int)light.B));

            var back = new SOLNOTECLightDevice { R = (short)r, G = (short)g, B = (short)b };
            SOLNOTECLightDevice.RGBtoHSV(back);
            // Hues such as 1/6 are not exact in binary, so the round trip is compared to six
            // decimal places.
            Assert.Equal(h, back.H, 6);
            Assert.Equal((1.0, 1.0), (back.S, back.I));
        }

        [Fact]
        public void LightConversionRules()
        {
            // Half intensity, half saturation orange, and back.
            var light = new SOLNOTECLightDevice { H = 30.0 / 360, S = 0.5, I = 0.5 };
            SOLNOTECLightDevice.HSVtoRGB(light);
            // Worked: the top channel is 0.5 × 255 = 127.5, which rounds to 128; the bottom is
            // 127.5 × (1 − 0.5) = 63.75, which rounds to 64; at 30° green is halfway between them,
            // 95.625, which rounds to 96.
            Assert.Equal((128, 96, 64), ((int)light.R, (int)light.G, (int)light.B));
            SOLNOTECLightDevice.RGBtoHSV(light);
            Assert.Equal(30.0 / 360, light.H, 6);
            Assert.Equal(0.5, light.S, 6);
            Assert.Equal(128 / 255.0, light.I, 6);

            // Grey keeps the hue and has no saturation; black keeps hue and saturation.
            var grey = new SOLNOTECLightDevice { H = 0.25, S = 0.7, R = 51, G = 51, B = 51 };
            SOLNOTECLightDevice.RGBtoHSV(grey);
            // A grey of 51 in every channel gives I = 51/255 = 0.2, and S is 0 because all
            // channels are equal.
            Assert.Equal((0.25, 0.0, 0.2), (grey.H, grey.S, grey.I));
            var black = new SOLNOTECLightDevice { H = 0.25, S = 0.7 };
            SOLNOTECLightDevice.RGBtoHSV(black);
            Assert.Equal((0.25, 0.7, 0.0), (black.H, black.S, black.I));

            // The number splits high byte to low byte into red, green and blue, and createRGB
            // packs them back into a long.
            SOLNOTECLightDevice.extractRGB(light, 0x12AB34);
            Assert.Equal((0x12, 0xAB, 0x34), ((int)light.R, (int)light.G, (int)light.B));
            Assert.Equal(0x12AB34L, SOLNOTECLightDevice.createRGB(light));

            // Setting a hue or saturation selects HSV mode, a temperature CCT mode.
            light.T = 4000;
            Assert.Equal(SOLNOTECLightMode.cct, light.Mode);
            light.setS(0.2, 5);
            // The second argument of setS is what TT reads back afterwards.
            Assert.Equal((SOLNOTECLightMode.hsv, 5L), (light.Mode, light.TT));

            var cat = new SOLNOTECLightDevice();
            // With no flags set the light is switched; isColor outranks isDimmable, and CCT
            // combined with colour gives colorHSVTunable.
            Assert.Equal(SOLNOTECLightCat.switched, cat.LightCategory);
            cat.isDimmable = true;
            Assert.Equal(SOLNOTECLightCat.dimmable, cat.LightCategory);
            cat.isCCT = true;
            Assert.Equal(SOLNOTECLightCat.dimmableTunable, cat.LightCategory);
            cat.isColor = true;
            Assert.Equal(SOLNOTECLightCat.colorHSVTunable, cat.LightCategory);
            cat.isCCT = false;
            Assert.Equal(SOLNOTECLightCat.colorHSV, cat.LightCategory);
        }

        [Fact]
        public void HvacGeneratorAndIntercomModelRules()
        {
            var hvac = new CPLLCHVACDevice();
            // The has flags are true only once their tables have entries; swing and smart stay
            // false because nothing is added to them.
            Assert.False(hvac.hasModes || hvac.hasFan || hvac.hasSwing || hvac.hasSmart);
            hvac.modes[CPLLCHVACDevice.cHeat] = "heat";
            hvac.fanModes[CPLLCHVACDevice.cAuto] = "auto";
            Assert.True(hvac.hasModes && hvac.hasFan);
            Assert.False(hvac.hasSwing || hvac.hasSmart);
            hvac.heat = new SOLNOTECRange { min = 5, max = 30, step = 0.5, value = 21 };
            Assert.Contains("heat=Range(min=5, max=30, step=0.5, value=21)", hvac.ToString());

            var gen = new SOLNOTECGeneratorDevice();
            // isRunning is true for both the exercising status and the running status.
            Assert.False(gen.isRunning);
            gen.status = SOLNOTECGeneratorStatus.exercising;
            Assert.True(gen.isRunning);
            gen.status = SOLNOTECGeneratorStatus.running;
            Assert.True(gen.isRunning);
            gen.hasFault = true; gen.faultCode = "E12";
            // ToString puts the fault code in quotes and writes booleans in lowercase.
            Assert.Contains("faultCode=\"E12\", hasMaintenance=false", gen.ToString());

            var intercom = new SOLNOTECIntercomDevice();
            intercom.stations.Add(new SOLNOTECIntercomStation { id = "1", name = "Door" });
            Assert.Contains("stations.Count=1", intercom.ToString());
        }
    }
}
