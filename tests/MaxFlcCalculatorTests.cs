/*
 * These tests run MaxFlcCalculator's current-rating and heat routines against one fixed set of
 * device and duty data. Helpers build a calculator for the duty and wrap the long-argument entry
 * points, passing mostly fixed values. Other helpers restate the loss formulas, so expected
 * results can be worked out by hand. Several tests depend on call order: calc_max_flc_lv2012
 * leaves state such as FLCResult and ModelNumberRG, which calc_derating, calculatePowerDissipated
 * and GetIECResult then read. Each test builds its own calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StarterCalculations;
using Xunit;

namespace StarterCalculations.Tests
{
    // Made-up thyristor data: vto 0.9 V, rt 0.5 mOhm, form factor 2.2, tj 125 C; a start of 15 s at 3.5 x FLC, 10 starts an hour, 50 % duty.
    public class MaxFlcCalculatorTests
    {
        /// <summary>
        /// Builds 22 names in steps of 10, padded to four digits: n = 1 gives "ST-0010B" and n = 22
        /// gives "ST-0220B". The list goes to the calculator as its model list, and the tab 1 test
        /// indexes it directly.
        /// </summary>
        private static readonly List<string> Models = Enumerable.Range(1, 22).Select(n => "ST-" + (n * 10).ToString("D4") + "B").ToList();

        /// <summary>
        /// The cycle is 15 s start, 165 s run and 180 s off, which is 360 s, so 10 starts fill 3600
        /// s. The ambient is a parameter so the derating tests can raise it to 50.
        /// </summary>
        private static MaxFlcCalculator Duty(double ambient = 40)
        {
            return new MaxFlcCalculator { StartFrequency = 10, StartRatio = 3.5, StartTime = 15, StopTime = 0, OffTime = 180, RunTime = 165, AmbientTemp = ambient };
        }

        /// <summary>
        /// Passes the calculator's own AmbientTemp, so a changed ambient reaches the search.
        /// busbarLimit is the last argument, and only the derating test sets it.
        /// </summary>
        private static double Lv2012(MaxFlcCalculator c, string model, int dutyCycle = 50, double busbarLimit = 0)
        {
            return c.calc_max_flc_lv2012(0, 15, 0, 345, 3.5, 0, c.AmbientTemp, 0.06, 0, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 125, 2.2, 0, 0, 0, 0, 0, false, model, 300, 10, 0, Models, dutyCycle,
                0.005, 0.01, 0.02, 0.025, 0, 0.1, 1, 5, 20, 0, busbarLimit);
        }

        /// <summary>
        /// Returns a junction temperature, which the tests compare with tj 125. The fifth RC pair
        /// is off by default, and rha can be overridden for the altitude test.
        /// </summary>
        private static double NonBypassTj(MaxFlcCalculator c, double flc, double rjc5 = 0, double cjc5 = 0, double rha = 0.1)
        {
            return c.calc_nonbypass_inline_flc(flc, 0.005, 0.01, 0.02, 0.025, rjc5, 0.1, 1, 5, 20, cjc5, 0.02, 50, rha, 5000, 0.9, 0.0005, 2.2, 125, 40, 15, 10, 3.5, 50, 0, 0);
        }

        private static double BypassTj(MaxFlcCalculator c, double flc)
        {
            return c.calc_bypass_inline_flc(flc, 0.005, 0.1, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 2.2, 125, 40, 15, 10, 3.5, 50, 0, 0);
        }

        /// <summary>
        /// Example: Power(700) = 0.9 / 2.2 × 700 + 0.0005 × 490000 ≈ 286.36 + 245 = 531.36.
        /// </summary>
        private static double Power(double current)
        {
            return 0.9 / 2.2 * current + 0.0005 * current * current;
        }

        // calc_start_power and calc_run_power of the source, at start ratio 3.5
        private static double StartPower(double flc)
        {
            // The start current is 3.5 × flc. The squared term is scaled by the fixed factor 91.86
            // / 150.
            return flc * 3.5 * 0.9 / 2.2 + flc * flc * 3.5 * 3.5 * 0.0005 * 91.86 / (120.0 + 12.0 * 2.5);
        }

        private static double RunPower(double flc)
        {
            // Matches Power(flc) except that the resistive term is halved.
            return flc * 0.9 / 2.2 + flc * flc * 0.0005 / 2.0;
        }

        [Fact]
        public void calc_max_flc_searches_the_flc_whose_start_junction_temperature_is_tj()
        {
            var c = Duty();

            // a heatsink this light settles within each phase: it starts at start power x rthha
            double flc = c.calc_max_flc(0, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 1e-6, 125, 0, false, 1);

            // The three resistances passed (0.06, 0.02 and 0.1) add up to 0.18. The search counts
            // as passing if 40 + start power × 0.18 lands within 0.1 degree of 125.
            Assert.InRange(40 + StartPower(flc) * (0.06 + 0.02 + 0.1), 124.9 - 1e-9, 125.1 + 1e-9);
        }

        [Fact]
        public void calc_max_flc_from_an_initial_flc_fills_the_temperature_lists_and_max_current_caps_it()
        {
            var c = Duty();

            // The search starts from an initial flc of 100, with 50 as the maximum current. While
            // the flag is false, the result is allowed to exceed 50.
            double flc = c.calc_max_flc(100, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 5, 125, 50, false, 1);
            int cycles = c.StartHsTemperatures.Count;
            // Setting the flag to true clamps the same search to the maximum current of 50.
            double capped = c.calc_max_flc(100, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 5, 125, 50, true, 1);

            Assert.True(flc > 50);
            Assert.Equal(50, capped);
            Assert.True(cycles > 1);
            // The lists are read after the capped call, yet each must hold as many entries as the
            // cycles counted after the first call.
            foreach (var list in new[] { c.OffHsTemperatures, c.StartHsTemperatures, c.RunHsTemperatures, c.StopHsTemperatures, c.SCRTemperatures })
                Assert.Equal(cycles, list.Count);
        }

        [Fact]
        public void calc_max_flc_lv2012_non_bypassed_gives_the_largest_whole_flc_under_tj()
        {
            var c = Duty();

            double flc = Lv2012(c, "ST-0100B");

            // The result must be a whole number of amps. One amp more, rounded to 3 decimals, must
            // reach 125, so flc is the largest whole value under tj.
            Assert.Equal(Math.Floor(flc), flc);
            Assert.True(NonBypassTj(c, flc) < 125);
            Assert.True(Math.Round(NonBypassTj(c, flc + 1), 3) >= 125);
            // The search also stores its result in FLCResult.
            Assert.Equal(flc, c.FLCResult);
        }

        [Fact]
        public void the_fifth_rc_pair_counts_only_when_rjc5_and_cjc5_are_both_set()
        {
            var c = Duty();

            // A fifth pair with only one of rjc5 and cjc5 set leaves the temperature unchanged.
            Assert.Equal(NonBypassTj(c, 200), NonBypassTj(c, 200, 0.01, 0));
            Assert.Equal(NonBypassTj(c, 200), NonBypassTj(c, 200, 0, 2));
            // 700 is the start current, 3.5 × 200. With tau = 0.01 × 2 = 0.02 s, exp(-750) is
            // about 0, so the pair adds about 0.01 × 531.36 ≈ 5.31 degrees.
            Assert.Equal(NonBypassTj(c, 200) + (1 - Math.Exp(-15 / 0.02)) * 0.01 * Power(700), NonBypassTj(c, 200, 0.01, 2), 9);
        }

        [Fact]
        public void calc_max_flc_lv2012_bypassed_gives_the_largest_whole_flc_under_tj()
        {
            var c = Duty();
            // The flag must be set before the search, because it selects the bypass model that
            // BypassTj checks.
            c.Bypassed = true;

            double flc = Lv2012(c, "ST-0100B");

            Assert.Equal(Math.Floor(flc), flc);
            Assert.True(BypassTj(c, flc) < 125);
            Assert.True(Math.Round(BypassTj(c, flc + 1), 3) >= 125);
        }

        [Fact]
        public void bypassed_models_in_the_list_carry_half_the_start_power()
        {
            var c = Duty();
            c.Bypassed = true;

            double unlisted = Lv2012(c, "ST-0288B");

            // The 287 name gets a higher flc than 288, but the 287 name with a different suffix
            // gets exactly the 288 result.
            Assert.True(Lv2012(c, "ST-0287B") > unlisted);
            Assert.Equal(unlisted, Lv2012(c, "ST-0287E-400"));
        }

        [Fact]
        public void altitude_over_1000_m_raises_the_heatsink_resistance_and_lowers_the_flc()
        {
            var c = Duty();
            double sea_level = Lv2012(c, "ST-0100B");
            // The expected temperature uses rha scaled by 1.2577999830245972. At 2000 m, the
            // unscaled rha must give the same temperature.
            double tj_at_sea_level = NonBypassTj(c, 200, rha: 0.1 * 1.2577999830245972);

            // At 1000 m the flc is unchanged, so altitude lowers it only above 1000 m.
            c.Altitude = 1000;
            Assert.Equal(sea_level, Lv2012(c, "ST-0100B"));
            c.Altitude = 2000;
            Assert.True(Lv2012(c, "ST-0100B") < sea_level);
            Assert.Equal(tj_at_sea_level, NonBypassTj(c, 200), 9);
            // calc_max_flc also reads Altitude. At 2000 m it returns less than a fresh calculator
            // does at sea level.
            Assert.True(c.calc_max_flc(0, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 1e-6, 125, 0, false, 1) < Duty().calc_max_flc(0, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 1e-6, 125, 0, false, 1));
        }

        [Fact]
        public void calc_derating_leaves_the_flc_at_50_percent_duty_and_40_degrees()
        {
            var c = Duty();
            // The search is run only for the state it leaves, which calc_derating reads.
            Lv2012(c, "ST-0100B");

            Assert.Equal(1000, c.calc_derating(1000));
        }

        [Fact]
        public void calc_derating_lowers_a_listed_model_for_a_hot_ambient_or_a_longer_duty()
        {
            var hot = Duty(50);
            Lv2012(hot, "ST-0287B");
            // (1000 - 620) / 10 per degree over 40, at 50 % duty
            Assert.Equal(620, hot.calc_derating(1000), 9);

            // Passing a busbar limit of 700 changes the derated result from 620 to 700.
            Lv2012(hot, "ST-0287B", 50, 700);
            Assert.Equal(700, hot.calc_derating(1000), 9);

            var hotBypassed = Duty(50);
            hotBypassed.Bypassed = true;
            Lv2012(hotBypassed, "ST-0287B");
            // (1040 - 940) / 10 per degree over 40
            Assert.Equal(940, hotBypassed.calc_derating(1040), 9);

            var longDuty = Duty();
            Lv2012(longDuty, "ST-0830B", 60);
            // (686 - 586) / 50 per percent over 50
            Assert.Equal(666, longDuty.calc_derating(686), 9);
        }

        [Fact]
        public void calc_derating_keeps_the_flc_of_a_model_not_in_its_list()
        {
            var c = Duty(50);
            // Model 100 at 50 degrees and 60 % duty keeps 1000, so a model outside the derating
            // list is not lowered.
            Lv2012(c, "ST-0100B", 60);

            Assert.Equal(1000, c.calc_derating(1000));
        }

        [Fact]
        public void calculatePowerDissipated_tab_0_adds_start_stop_and_run_losses_into_PowerResult()
        {
            var c = Duty();
            double flc = Lv2012(c, "ST-0010B");

            double power = c.calculatePowerDissipated(0, 15, 10, 345, 3.5, 2, 40, 0.06, 0, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 125, 2.2, 0, 0, 0, 0, 0, false, "ST-0010B", 300, 10, 0, Models, 50);

            // Each of the three bracketed terms uses a share of 3600 s. The start share is 150 s
            // at 3.5 × 300, the stop share is 10 × 10 s at 2 × 300, and the flc runs for the rest
            // of 1800 s. The constant 35 is then added.
            double expected = 3 * (15 * 10 / 3600.0 * Power(3.5 * 300) + 10 * 10 / 3600.0 * Power(2 * 300) + (1800 - 15 * 10) / 3600.0 * Power(flc)) + 35;
            Assert.Equal(expected, power, 6);
            Assert.Equal(power, c.PowerResult);
        }

        [Fact]
        public void calculatePowerDissipated_tab_1_adds_the_constant_of_the_models_place_into_PowerResultSelectModel()
        {
            var c = Duty();
            Lv2012(c, "ST-0010B");
            // Argument 400 replaces 300 as the base of the start current. The stop arguments are
            // 0, so no stop term appears.
            Func<string, double> power = name => c.calculatePowerDissipated(0, 15, 0, 345, 3.5, 0, 40, 0.06, 0, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 125, 2.2, 0, 0, 0, 0, 400, false, name, 300, 10, 1, Models, 50);

            double notListed = power("ST-9999B");
            Assert.Equal(3 * (15 * 10 / 3600.0 * Power(3.5 * 400) + (1800 - 15 * 10) / 3600.0 * Power(c.FLCResult)), notListed, 6);
            // Models[2], Models[3], Models[11] and Models[12] add 35, 50, 120 and 140 over an
            // unlisted name.
            Assert.Equal(35, power(Models[2]) - notListed, 9);
            Assert.Equal(50, power(Models[3]) - notListed, 9);
            Assert.Equal(120, power(Models[11]) - notListed, 9);
            Assert.Equal(140, power(Models[12]) - notListed, 9);
            // PowerResultSelectModel keeps the result of the last call, for Models[12].
            Assert.Equal(140 + notListed, c.PowerResultSelectModel, 9);
        }

        [Fact]
        public void GetPowerResult_gives_the_start_and_run_losses_of_the_last_calc_max_flc()
        {
            var c = Duty();
            double flc = c.calc_max_flc(100, 0.9, 0.0005, 0.06, 0.02, 0, 10000, 0.1, 5, 125, 0, false, 1);
            double start = StartPower(flc), run = RunPower(flc);

            // run time 165 s of 360: the 6 x (run + start share) floor holds
            Assert.Equal((6 * (run + 15 * start / 3600) * 1.1 + 20).ToString("F1"), c.GetPowerResult(20, flc));
            // With no off time, the other formula applies. Start loss covers 6 × 15 × 10 s and run
            // loss covers 6 × (3600 − 150) s, both over 3600 s.
            c.OffTime = 0;
            Assert.Equal(((start * 6 * 15 * 10 + run * 6 * (3600 - 150)) / 3600 * 1.1 + 20).ToString("F1"), c.GetPowerResult(20, flc));
        }

        [Fact]
        public void GetIECResult_writes_AC53a_or_AC53b_and_the_inside_delta_current()
        {
            var c = Duty();

            // The format is current, class, ratio-time, then duty-starts.
            Assert.Equal("276 A: AC53a: 3.5-15: 50-10", c.GetIECResult(276));
            c.InsideDeltaChecked = true;
            // Inside delta multiplies the current by 1.5: 276 × 1.5 = 414.
            Assert.Equal("414 A: AC53a: 3.5-15: 50-10", c.GetIECResult(276));
            c.Bypassed = true;
            // Bypass switches the class to AC53b and ends the text with 345 in place of
            // duty-starts.
            Assert.Equal("276 A: AC53b: 3.5-15: 345", c.GetIECResult(276));
            c.SixWire = true;
            // InsideDeltaChecked is still set here, so the 414 may not come from SixWire alone.
            Assert.Equal("414 A: AC53b: 3.5-15: 345", c.GetIECResult(276));
        }

        [Fact]
        public void GetIECResult_gives_a_bypassed_287_model_its_own_flc()
        {
            var c = Duty();
            c.Bypassed = true;

            double flc = Lv2012(c, "ST-0287B");

            // After a bypassed search for the 287 model, GetIECResult ignores its argument of 100
            // and prints the search's flc with no decimals.
            Assert.Equal(287, c.ModelNumberRG);
            Assert.Equal(flc.ToString("F0") + " A: AC53b: 3.5-15: 345", c.GetIECResult(100));
        }

        [Fact]
        public void heatsink_temperature_limits_follow_their_formulas()
        {
            var c = new MaxFlcCalculator();

            Assert.Equal(46.44770545454547, c.CalcMaxHsStartTemp(0.9, 0.0005, 0.06, 0.02, 0.1, 125, 200, 3.5), 9);
            Assert.Equal(124.9584, c.CalcMaxHsRunTemp(0.9, 0.0005, 0.06, 0.02, 125, 200), 9);
            // Example: 40 + RunPower(200) × 0.1 = 40 + (81.818 + 10) × 0.1 ≈ 49.1818.
            Assert.Equal(49.18181818181818, c.CalcNormHsRunTemp(0.9, 0.0005, 0.1, 125, 200, 40), 9);
        }

        [Fact]
        public void CalculateOffTime_and_convert_to_whole_number_round_as_the_duty_needs()
        {
            var c = new MaxFlcCalculator();

            // The off time equals 3600 / starts × (100 − duty) / 100. So 360 × 0.5 = 180, and 900
            // × 0.25 = 225.
            Assert.Equal(180, c.CalculateOffTime(50, 10));
            Assert.Equal(225, c.CalculateOffTime(75, 4));
            // The conversion rounds half up: 12.5 becomes 13 and 12.49 becomes 12.
            Assert.Equal(13, c.convert_to_whole_number("12.5"));
            Assert.Equal(12, c.convert_to_whole_number("12.49"));
        }

        [Fact]
        public void an_empty_or_too_long_model_name_counts_as_model_0()
        {
            var c = Duty();

            // Both the empty name and the longer 287 name leave ModelNumberRG at 0.
            Lv2012(c, "");
            Assert.Equal(0, c.ModelNumberRG);
            Lv2012(c, "ST-0287B-EXTRA1");
            Assert.Equal(0, c.ModelNumberRG);
        }
    }
}
