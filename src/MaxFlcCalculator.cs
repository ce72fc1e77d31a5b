/*
 * Searches for the largest full-load current (FLC) whose modelled semiconductor junction
 * temperature stays below a limit tj across repeated start, run, stop and off phases, then derates
 * it and turns it into dissipation figures and AC53 rating strings. Callers set the input
 * properties, then run either calc_max_flc, which moves a fractional current until a
 * single-time-constant heatsink model lands within 0.1 degree of tj, or calc_max_flc_lv2012, which
 * raises a whole-amp current through calc_nonbypass_inline_flc or calc_bypass_inline_flc until tj
 * is reached. State is carried in instance fields: calc_max_flc_lv2012 leaves full_load_power,
 * current_model_number and the derating_* snapshot that calculatePowerDissipated and calc_derating
 * read, and calc_max_flc leaves power_start and power_run for GetPowerResult. So calc_derating and
 * calculatePowerDissipated depend on an earlier calc_max_flc_lv2012 call on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace StarterCalculations
{
    /// <summary>
    /// Results live in instance fields shared by all methods, with no locking, so concurrent calls
    /// on one instance would interleave their writes.
    /// </summary>
    public class MaxFlcCalculator
    {

        // inputs
        #region inputs

        private double start_freq;

        private double duty_cycleVal;

        private double bypass_overLoad_limit;

        private double scr_risk_factor;

        private double itsm_limit;

        private double bypass_carry_limit;

        private double busbar_carry_limit_externally_bypass;

        private double busbar_carry_limit;

        private double max_allowed_flc_nonbypass;

        private double tab_number;

        private double start_current;

        /// <summary>
        /// Multiple of FLC drawn during a start; it scales start power in calc_start_power, caps
        /// FLC in check_rms_current and is printed by GetIECResult.
        /// </summary>
        private double start_ratio;

        /// <summary>
        /// Seconds per start, used by the start phase of calc_max_flc's heatsink model, the
        /// running-time terms of calculatePowerDissipated and GetPowerResult, and the AC53 strings.
        /// </summary>
        private double start_time;

        /// <summary>
        /// Stop-ramp seconds for CalcHsStopTemp and the per-hour time terms; the inline models take
        /// their stop time as an argument instead.
        /// </summary>
        private double stop_time;

        /// <summary>
        /// Seconds off per cycle, used for cooling in CalcHsOffTemp and for the on-load figures in
        /// GetPowerResult and GetIECResult.
        /// </summary>
        private double off_time;

        /// <summary>
        /// Seconds of running per cycle in calc_max_flc's heatsink model.
        /// </summary>
        private double run_time;

        /// <summary>
        /// Added to modelled rises to get absolute temperatures in calc_start_junct_temp and
        /// check_continuous_current, and copied into the derating snapshot.
        /// </summary>
        private double amb_temp;

        private int inputmaxFLC;

        private int setMaxFLC;

        /// <summary>
        /// Only affects which AC53b string GetIECResult builds.
        /// </summary>
        private bool sixWire;

        /// <summary>
        /// When true, running losses are zero in calc_run_power and calculatePowerDissipated, and
        /// calc_max_flc_lv2012 switches to the bypass thermal model.
        /// </summary>
        private bool bypassed;

        private bool inside_delta;

        /// <summary>
        /// Read by CheckRthha to scale heatsink-to-ambient resistance.
        /// </summary>
        private double altitude;

        #endregion

        // outputs
        #region outputs

        private double hsOffTemp;

        /// <summary>
        /// Rise above ambient at the end of the start phase in calc_max_flc; calc_max_flc_lv2012
        /// reuses it for the absolute unbypassed total returned by calc_nonbypass_inline_flc.
        /// </summary>
        private double hsStartTemp;

        private double hsStartTemp_bypass;

        private double hsRunTemp;

        private double hsStopTemp;

        /// <summary>
        /// Working FLC: moved by the searches, trimmed by the check helpers and read by the power
        /// helpers, so its value at any call decides their results.
        /// </summary>
        private double full_load_I;

        /// <summary>
        /// Model number parsed by calc_max_flc_lv2012, 0 for names containing 0287E; GetIECResult
        /// compares it with 287 and 323.
        /// </summary>
        private double modelNumberRG;

        /// <summary>
        /// Holds the whole-degree part of the latest run rise in calc_max_flc, not a count of
        /// passes.
        /// </summary>
        private int finalIterationCount;

        /// <summary>
        /// Start-phase loss at the final current from calc_max_flc_lv2012, possibly doubled by
        /// model size; calculatePowerDissipated inverts it back to a current.
        /// </summary>
        private double full_load_power;

        /// <summary>
        /// Tab 0 result of calculatePowerDissipated; full_load_power_selectModelRG below holds the
        /// tab 1 result.
        /// </summary>
        private double full_load_powerRG;

        private double full_load_power_selectModelRG;

        /// <summary>
        /// One entry per inner iteration of calc_max_flc, appended only when initialFLC is
        /// positive; the five lists grow together, so equal indexes belong to the same iteration.
        /// </summary>
        private List<double> offHsTemperatures;

        private List<double> startHsTemperatures;

        private List<double> stopHsTemperatures;

        private List<double> runHsTemperatures;

        private List<double> scrTemperatures;

        /// <summary>
        /// Selects the inside-delta current conversion in GetIECResult.
        /// </summary>
        private bool inside_delta_checked;


        /// <summary>
        /// Start and running losses at the final calc_max_flc current, kept for GetPowerResult.
        /// </summary>
        private double power_start;

        private double power_run;

        private double power_runRG;

        private double vtoRG;

        private double rtRG;

        /// <summary>
        /// Previous inner-iteration start rise, compared with the new one to decide when the
        /// heatsink cycle has settled.
        /// </summary>
        private double last_hsStartTemp;

        private double last_hsStopTemp;

        private double junct_temp;

        /// <summary>
        /// Heatsink rise fed to calc_start_junct_temp; it must be set before that call.
        /// </summary>
        private double hs_temp;

        /// <summary>
        /// Peak heatsink temperature from the latest calc_bypass_inline_flc call; the bypass search
        /// stops raising current once it reaches 105. The non-bypassed field below plays the same
        /// part for calc_nonbypass_inline_flc.
        /// </summary>
        private double ts_heatsink_limit_bypassed;

        private double ts_heatsink_limit_nonbypassed;

        /// <summary>
        /// These derating_* fields are a snapshot written at the end of calc_max_flc_lv2012 and
        /// read by calc_derating and calc_duty_derated.
        /// </summary>
        private double derating_duty_cycle;

        private double derating_amb_temp;

        private int derating_modelNumber;

        /// <summary>
        /// Set by calc_max_flc_lv2012 and read by calc_bypass_inline_flc to pick half start power.
        /// </summary>
        private int current_model_number;

        private string current_model_number2;

        private bool derating_Bypassed;

        private double derating_percent100_60c_busbarcarry_limit;

        private double derating_full_load_flc;

        #endregion outputs


        #region inputs properties
        /// <summary>
        /// Starts per hour; the code divides 3600 by it in several places.
        /// </summary>
        public double StartFrequency { get { return start_freq; } set { start_freq = value; } }

        public double DutyCycle { get { return duty_cycleVal; } set { duty_cycleVal = value; } }

        public double Bypass_OverLoad_Limit { get { return bypass_overLoad_limit; } set { bypass_overLoad_limit = value; } }

        public double SCR_Risk_Factor { get { return scr_risk_factor; } set { scr_risk_factor = value; } }

        public double ITSM_Limit { get { return itsm_limit; } set { itsm_limit = value; } }

        public double Bypass_Carry_Limit { get { return bypass_carry_limit; } set { bypass_carry_limit = value; } }

        public double Busbar_Carry_Limit_Externally_Bypass { get { return busbar_carry_limit_externally_bypass; } set { busbar_carry_limit_externally_bypass = value; } }

        public double Busbar_Carry_Limit { get { return busbar_carry_limit; } set { busbar_carry_limit = value; } }

        public double Max_Allowed_FLC_Nonbypass { get { return max_allowed_flc_nonbypass; } set { max_allowed_flc_nonbypass = value; } }

        public double Tab_Number { get { return tab_number; } set { tab_number = value; } }

        public double StartCurrent { get { return start_current; } set { start_current = value; } }

        public double StartRatio { get { return start_ratio; } set { start_ratio = value; } }

        public double StartTime { get { return start_time; } set { start_time = value; } }

        public double StopTime { get { return stop_time; } set { stop_time = value; } }

        public double OffTime { get { return off_time; } set { off_time = value; } }

        public double RunTime { get { return run_time; } set { run_time = value; } }

        public double AmbientTemp { get { return amb_temp; } set { amb_temp = value; } }

        public int InputmaxFLC { get { return inputmaxFLC; } set { inputmaxFLC = value; } }

        public int SetMaxFLC { get { return setMaxFLC; } set { setMaxFLC = value; } }

        public bool SixWire { get { return sixWire; } set { sixWire = value; } }

        public bool Bypassed { get { return bypassed; } set { bypassed = value; } }

        public bool InsideDelta { get { return inside_delta; } set { inside_delta = value; } }

        public double Altitude { get { return altitude; } set { altitude = value; } }

        #endregion


        #region outputs properties
        public double HsOffTemp { get { return hsOffTemp; } }

        public double HsStartTemp { get { return hsStartTemp; } }

        public double HsStartTemp_Bypass { get { return hsStartTemp_bypass; } }

        public double HsRunTemp { get { return hsRunTemp; } }

        public double HsStopTemp { get { return hsStopTemp; } }

        /// <summary>
        /// Last full_load_I, written by calc_max_flc and calc_max_flc_lv2012.
        /// </summary>
        public double FLCResult { get { return full_load_I; } }

        public double ModelNumberRG { get { return modelNumberRG; } }

        /// <summary>
        /// The stored int widened to double.
        /// </summary>
        public double FinalIterationCount { get { return finalIterationCount; } }

        public double PowerResult { get { return full_load_powerRG; } }

        public double PowerResultSelectModel { get { return full_load_power_selectModelRG; } }

        /// <summary>
        /// These return the field itself; it is null until calc_max_flc runs with a positive
        /// initialFLC, and a later such run replaces it with a new list.
        /// </summary>
        public List<double> OffHsTemperatures { get { return offHsTemperatures; } }

        public List<double> StartHsTemperatures { get { return startHsTemperatures; } }

        public List<double> StopHsTemperatures { get { return stopHsTemperatures; } }

        public List<double> RunHsTemperatures { get { return runHsTemperatures; } }

        public List<double> SCRTemperatures { get { return scrTemperatures; } }

        public bool InsideDeltaChecked { get { return inside_delta_checked; } set { inside_delta_checked = value; } }
        #endregion 

        /// <summary>
        /// Nothing is initialised here: numbers start at 0, flags at false, lists and strings at
        /// null, so every input property a calculation reads has to be set first.
        /// </summary>
        public MaxFlcCalculator()
        {


        }


        #region calcs

        /// <summary>
        /// Returns an FLC after a search and several caps. With initialFLC &gt; 0 it evaluates
        /// rather than searches: the current is nudged once, the heatsink cycle settles and each
        /// inner iteration is recorded in the lists. With initialFLC &lt;= 0 it keeps adjusting
        /// until |junct_temp| lies within tj ± 0.1 or 9,000,000 passes. The result is then
        /// multiplied by adjust_ratio, lowered by check_continuous_current, capped by
        /// check_rms_current and, when check_max_current is set, by max_current.
        /// </summary>
        public double calc_max_flc(double initialFLC, double vto, double rt, double rthjc, double rthch, double av_current, double rms_current, double rthha, double mass, double tj, double max_current, bool check_max_current, double adjust_ratio)
        {
            // Clears state from any earlier call so the first pass starts from a cold heatsink;
            // the step rule below relies on junct_temp starting at 0.
            hsOffTemp = 0.0;
            hsStartTemp = 0.0;
            hsRunTemp = 0.0;
            hsStopTemp = 0.0;
            last_hsStartTemp = 0.0;
            last_hsStopTemp = 0.0;
            hs_temp = 0.0;
            junct_temp = 0.0;
            power_start = 0.0;
            power_run = 0.0;

            // Heatsink temperature check/ Rthha check
            double rthha_check = CheckRthha(rthha);

            // The trial current starts at initialFLC, so a search from 0 climbs by at most 0.101
            // per pass.
            full_load_I = initialFLC;
            // Lists are recreated only for a positive initialFLC; otherwise they keep what an
            // earlier call left, or stay null on a fresh instance.
            if (initialFLC > 0)
            {
                offHsTemperatures = new List<double>();
                startHsTemperatures = new List<double>();
                stopHsTemperatures = new List<double>();
                runHsTemperatures = new List<double>();
                scrTemperatures = new List<double>();
            }
            // Counts outer passes as a guard against a search that never reaches the band.
            double stop_flagger = 0.0;
            finalIterationCount = 0;
            do
            {
                // Step by distance from tj: more than 1 below, both additions apply (+0.101);
                // between 1 and 0.1 below, +0.001; more than 0.1 above, -1.0; inside the band, no
                // change. Example tj 125: 120 gives +0.101, 124.5 gives +0.001, 124.95 none, 125.5
                // gives -1.0.
                if (junct_temp < tj - 1.0) full_load_I += 0.1;
                if (junct_temp < tj - 0.1) full_load_I += 0.001;
                if (junct_temp > tj + 0.1) full_load_I -= 1.0;
                // Both losses depend on full_load_I, so they are recomputed after each step,
                // before the heatsink model runs.
                power_start = calc_start_power(vto, rt);
                power_run = calc_run_power(vto, rt);
                // Resets the start and stop rises so each trial current settles from a cold
                // heatsink.
                hsStartTemp = 0.0;
                hsStopTemp = 0.0;
                finalIterationCount = 0;
                // Repeats off, start, run and stop, each phase starting from the rise the previous
                // one ended at, until the start rise changes by less than about 0.1 percent.
                // Because last_hsStartTemp begins at 0, the first pass always repeats unless the
                // start rise is itself 0.
                do
                {
                    hsOffTemp = CalcHsOffTemp(rthha_check, mass);
                    last_hsStartTemp = hsStartTemp;
                    hsStartTemp = CalcHsStartTemp(rthha_check, mass);
                    hsRunTemp = CalcHsRunTemp(rthha_check, mass);
                    last_hsStopTemp = hsStopTemp;
                    hsStopTemp = CalcHsStopTemp(rthha_check, mass);
                    finalIterationCount = (int)hsRunTemp;
                    // Only evaluation mode tracks junction temperature per inner pass; the search
                    // computes it once after the heatsink settles.
                    if (initialFLC > 0)
                    {
                        offHsTemperatures.Add(hsOffTemp);
                        startHsTemperatures.Add(hsStartTemp);
                        stopHsTemperatures.Add(hsStopTemp);
                        runHsTemperatures.Add(hsRunTemp);
                        // calc_start_junct_temp adds this heatsink rise to the start-loss drop
                        // across junction-to-case and case-to-heatsink, plus ambient.
                        hs_temp = hsStartTemp;
                        junct_temp = calc_start_junct_temp(rthjc, rthch);
                        scrTemperatures.Add(junct_temp);
                    }
                }
                while (Math.Abs(last_hsStartTemp) < Math.Abs(hsStartTemp * 0.999) || Math.Abs(last_hsStartTemp) > Math.Abs(hsStartTemp / 0.999));
                // A positive initialFLC stops after one settled cycle.
                if (initialFLC > 0) break;
                if ((stop_flagger += 1.0) > 9000000.0)
                {
                    break;
                }
                hs_temp = hsStartTemp;
                junct_temp = calc_start_junct_temp(rthjc, rthch);
            }
            while (Math.Abs(junct_temp) < Math.Abs(tj - 0.1) || Math.Abs(junct_temp) > Math.Abs(tj + 0.1));
            // adjust_ratio is applied first, so the continuous and RMS checks act on the scaled
            // current.
            full_load_I *= adjust_ratio;
            check_continuous_current(vto, rt, tj, rthha_check, rthjc, rthch);
            check_rms_current(rms_current, av_current);
            if (check_max_current && max_current < full_load_I) full_load_I = max_current;
            // Recomputed at the final current because GetPowerResult reads power_start and
            // power_run.
            power_start = calc_start_power(vto, rt);
            power_run = calc_run_power(vto, rt);
            return full_load_I;
        }

        /// <summary>
        /// Solves P = (vto/formFactor)*I + rt*I^2 for its positive root. Example vto/formFactor
        /// 0.5, rt 0.001, P 100: (-0.5 + sqrt(0.4 + 0.25)) / 0.002 ≈ 153 A, and 0.5*153 +
        /// 0.001*153^2 ≈ 100. rt of 0 gives NaN.
        /// </summary>
        private double power_to_full_load_FLC(double pair_power, double vto, double formFactor, double rt)
        {
            double full_load_FLC_from_pair_power = (((-vto / formFactor) + Math.Sqrt((4.0 * rt * pair_power) + Math.Pow(vto / formFactor, 2.0))) / (2.0 * rt));
            return full_load_FLC_from_pair_power;
        }

        /// <summary>
        /// Estimates total dissipation in watts: average start, stop and running losses over an
        /// hour, times 3, plus a fixed allowance chosen by the model's position in ModelList.
        /// tabNumber 0 uses MaxAllowedFLC for start and stop currents and stores the result in
        /// full_load_powerRG; tabNumber 1 uses max_current and stores it in
        /// full_load_power_selectModelRG; any other tab returns 0 and changes nothing.
        /// </summary>
        public double calculatePowerDissipated(double initialPav, double start_duration, double stop_duration, double time_between_starts, double scale_factor, double scale_factor_stop, double tamb, double rjc, double cjc, double rch, double cch, double rha, double cha, double vto, double rt, double tj, double form_factor, double dtlimit, double dtjmax, double av_current, double rms_current, double max_current, bool check_max_current, string modelName, double MaxAllowedFLC, double StartPerHour, int tabNumber, List<string> ModelList, int duty_cycle)
        {
            double result2 = 0.0;

            if (tabNumber == 0)
            {
                int i = 0;

                // Leaves i as the index of modelName in ModelList, or -1 when absent; with an
                // empty list the loop body never runs and i stays 0.
                foreach (string any_string in ModelList)
                {
                    string[] strArry = ModelList.ToArray();
                    i = Array.IndexOf(strArry, modelName);
                }

                double constant = 0.0;
                // Allowance by index band: 0-2 gives 35, 3-7 gives 50, 8-11 gives 120, 12-21 gives
                // 140; -1 or an index above 21 adds nothing.
                if (i >= 0 & i <= 2)
                {
                    constant = 35.0;
                }
                else
                {
                    if (i >= 3 & i <= 7)
                    {
                        constant = 50.0;
                    }
                    else
                    {
                        if (i >= 8 & i <= 11)
                        {
                            constant = 120.0;
                        }
                        else
                        {
                            if (i >= 12 & i <= 21)
                            {
                                constant = 140.0;
                            }
                        }
                    }
                }

                double startFLCScalor_basedrunningFLCScalor = scale_factor * MaxAllowedFLC;
                double stopFLCScalor_basedrunningFLCScalor = scale_factor_stop * MaxAllowedFLC;
                // full_load_power holds the start-phase loss left by calc_max_flc_lv2012, so
                // inverting it and dividing by scale_factor brings the current back to running
                // level.
                double full_load_I2 = (power_to_full_load_FLC(full_load_power, vto, form_factor, rt) / scale_factor);
                double start_power = (vto / form_factor * startFLCScalor_basedrunningFLCScalor + (rt * (startFLCScalor_basedrunningFLCScalor * startFLCScalor_basedrunningFLCScalor)));
                double stop_power = (vto / form_factor * stopFLCScalor_basedrunningFLCScalor + (rt * (stopFLCScalor_basedrunningFLCScalor * stopFLCScalor_basedrunningFLCScalor)));
                // Energy per hour over 3600: start_duration 10 s, 6 starts, start_power 900 W
                // gives 10*6/3600*900 = 15 W average.
                double startDissipation = (start_duration * StartPerHour / 3600) * start_power;
                double stopDissipation = (stop_duration * StartPerHour / 3600) * stop_power;


                double running_fullFLC_power;

                // A bypassed unit is given no running loss.
                if (!bypassed)
                {
                    running_fullFLC_power = vto / form_factor * full_load_I2 + (rt * (full_load_I2 * full_load_I2));
                }
                else
                {
                    running_fullFLC_power = 0;
                }
                // 3600*duty_cycle/100 is integer arithmetic because duty_cycle is an int, so duty
                // 33 gives 1188. Start and stop time per hour is then removed using the StartTime,
                // StopTime and StartFrequency properties, not the start_duration, stop_duration
                // and StartPerHour arguments. Example duty 50, start 10 s, stop 5 s, 6 starts:
                // 1800 - 90 = 1710 s.
                double normalRunning_residual_time = (3600 * duty_cycle / 100 - (start_time + stop_time) * start_freq);
                double runDissipation = (normalRunning_residual_time / 3600) * running_fullFLC_power;
                // The three averages are summed, tripled, and the model allowance is added.
                double total_DP = (startDissipation + stopDissipation + runDissipation) * 3;
                full_load_powerRG = total_DP + constant;
                result2 = full_load_powerRG;
            }
            else
            {
                if (tabNumber == 1)
                {
                    int i = 0;

                    foreach (string any_string in ModelList)
                    {
                        string[] strArry = ModelList.ToArray();
                        i = Array.IndexOf(strArry, modelName);
                    }

                    double constant = 0.0;
                    if (i >= 0 & i <= 2)
                    {
                        constant = 35.0;
                    }
                    else
                    {
                        if (i >= 3 & i <= 7)
                        {
                            constant = 50.0;
                        }
                        else
                        {
                            if (i >= 8 & i <= 11)
                            {
                                constant = 120.0;
                            }
                            else
                            {
                                if (i >= 12 & i <= 21)
                                {
                                    constant = 140.0;
                                }
                            }
                        }
                    }

                    // Same steps as tab 0, except that start and stop currents scale max_current.
                    double startFLCScalor_basedrunningFLCScalor = scale_factor * max_current;
                    double stopFLCScalor_basedrunningFLCScalor = scale_factor_stop * max_current;
                    double full_load_I2 = (power_to_full_load_FLC(full_load_power, vto, form_factor, rt) / scale_factor);
                    double start_power = (((vto / form_factor) * startFLCScalor_basedrunningFLCScalor) + (rt * (startFLCScalor_basedrunningFLCScalor * startFLCScalor_basedrunningFLCScalor)));
                    double stop_power = (((vto / form_factor) * stopFLCScalor_basedrunningFLCScalor) + (rt * (stopFLCScalor_basedrunningFLCScalor * stopFLCScalor_basedrunningFLCScalor)));
                    double startDissipation = (start_duration * StartPerHour / 3600) * start_power;
                    double stopDissipation = (stop_duration * StartPerHour / 3600) * stop_power;


                    double running_fullFLC_power;

                    if (!bypassed)
                    {
                        running_fullFLC_power = ((vto / form_factor) * full_load_I2) + (rt * (full_load_I2 * full_load_I2));
                    }
                    else
                    {
                        running_fullFLC_power = 0;
                    }
                    double normalRunning_residual_time = (3600 * duty_cycle / 100 - (start_time + stop_time) * start_freq);
                    double runDissipation = (normalRunning_residual_time / 3600) * running_fullFLC_power;
                    double total_DP = (startDissipation + stopDissipation + runDissipation) * 3;
                    full_load_power_selectModelRG = total_DP + constant;
                    result2 = full_load_power_selectModelRG;
                }
            }
            return result2;
        }

        /// <summary>
        /// Finds the largest whole-amp running current whose total modelled junction temperature
        /// stays below tj, using calc_nonbypass_inline_flc with five junction stages or
        /// calc_bypass_inline_flc with one, chosen by Bypassed. It also sets modelNumberRG,
        /// current_model_number, full_load_power and the derating_* snapshot, and writes the result
        /// to full_load_I.
        /// </summary>
        public double calc_max_flc_lv2012(double initialPav, double start_duration, double stop_duration, double time_between_starts, double scale_factor, double scale_factor_stop, double tamb, double rjc, double cjc, double rch, double cch, double rha, double cha, double vto, double rt, double tj, double form_factor, double dtlimit, double dtjmax, double av_current, double rms_current, double max_current, bool check_max_current, string modelName, double MaxAllowedFLC, double StartPerHour, int tabNumber, List<string> ModelList, int duty_cycle, double rjc1, double rjc2, double rjc3, double rjc4, double rjc5, double cjc1, double cjc2, double cjc3, double cjc4, double cjc5, double percent100_60c_busbarcarry_limit)
        {

            double resultFLC = 0.0;
            hs_temp = 0.0;
            // Overwritten once the search ends.
            full_load_power = initialPav;
            long final_iterated_control_for_stopping_infinit_loop = 0;
            power_run = 0.0;
            // Integer division on rounded values: a StartFrequency that Convert.ToInt32 rounds to
            // 0 throws DivideByZeroException here, before any search.
            int normalRunning_residual_time = (3600 - (Convert.ToInt32(start_freq) * Convert.ToInt32(start_time))) / Convert.ToInt32(start_freq);
            double Flc_control_value_for_reducingInerationTime = 0;
            double Flc_control_value_for_reducingInerationTimebypass = 0;
            hsStartTemp = 0.0;
            hsStartTemp_bypass = 0;

            int modelNumber = 0;

            double running_finalflc_Scalor = 0.0;
            double running_finalFLCSampleArms_basedrunningFLCScalor = 0.0;
            double final_flc = 0;

            // Names containing 0287E skip parsing: current_model_number becomes 0, so
            // calc_bypass_inline_flc finds no half-power match, and the text after the last '-'
            // goes to current_model_number2.
            if (modelName.Contains("0287E"))
            {
                current_model_number2 = modelName.Substring(modelName.LastIndexOf('-') + 1);
                current_model_number = 0;
            }
            else
            {
                current_model_number = convertModelNameToModelNumber(modelName);
            }
            // Read later by GetIECResult.
            modelNumberRG = current_model_number;

            if (!(Bypassed))
            {
                double presentJunctionTemp = 0;
                double TOTAL_JUNCT_TEMP = 0;
                double real_heatsink_temp = 0;
                double junctTemp = 0.0;

                // presentJunctionTemp stays 0 in this loop, so for a positive tj each pass adds
                // exactly 1 A, starting from 1.
                do
                {
                    if (presentJunctionTemp < tj)
                    {
                        Flc_control_value_for_reducingInerationTime += 1.0;
                    }
                    else if (presentJunctionTemp > tj)
                    {
                        Flc_control_value_for_reducingInerationTime -= 1.0;
                    }

                    TOTAL_JUNCT_TEMP = calc_nonbypass_inline_flc(Flc_control_value_for_reducingInerationTime, rjc1, rjc2, rjc3, rjc4, rjc5, cjc1, cjc2, cjc3, cjc4, cjc5, rch, cch, rha, cha, vto, rt, form_factor, tj, tamb, start_duration, start_freq, scale_factor, duty_cycle, stop_duration, scale_factor_stop);
                    hsStartTemp = TOTAL_JUNCT_TEMP;
                    // Rounded to 3 decimals before the comparison, so a total less than 0.0005
                    // below tj rounds to tj and counts as reaching it.
                    real_heatsink_temp = Math.Round(hsStartTemp, 3);

                    // Reaching tj steps back one amp and stops, keeping the last current that
                    // stayed below it. Example tj 125: 412 A gives 124.8, 413 A gives 125.3,
                    // result 412.
                    if (real_heatsink_temp < tj)
                    {
                        junctTemp = real_heatsink_temp;
                    }
                    else
                    {
                        Flc_control_value_for_reducingInerationTime -= 1;
                        break;
                    }
                    if ((final_iterated_control_for_stopping_infinit_loop += 1L) > 9000000L)
                    {
                        break;
                    }
                }
                while (((real_heatsink_temp < tj) && (ts_heatsink_limit_nonbypassed < 105.0)));

                // The loop also ends when the peak heatsink temperature from the last call reaches
                // 105; the current that did so is then kept without stepping back.
                running_finalflc_Scalor = (scale_factor * Flc_control_value_for_reducingInerationTime);
                // Loss at the start current scale_factor*FLC. Example FLC 400, scale 3,
                // vto/form_factor 0.5, rt 0.001: 0.5*1200 + 0.001*1200^2 = 2040 W.
                running_finalFLCSampleArms_basedrunningFLCScalor = (vto / form_factor) * running_finalflc_Scalor + (rt * (running_finalflc_Scalor * running_finalflc_Scalor));
                full_load_power = running_finalFLCSampleArms_basedrunningFLCScalor;

                final_flc = Flc_control_value_for_reducingInerationTime;

            }
            //by pass switched
            else
            {
                double presentJunctionTemp = 0;
                double final_value = 0.0;
                double analysed_value = 0.0;
                double TOTAL_JUNCT_TEMP = 0;
                double real_heatsink_temp = 0;
                double junctTemp = 0.0;

                do
                {
                    if (presentJunctionTemp < tj)
                    {
                        Flc_control_value_for_reducingInerationTimebypass += 1.0;
                    }
                    else if (presentJunctionTemp > tj)
                    {
                        Flc_control_value_for_reducingInerationTimebypass -= 1.0;
                    }

                    // Same one-amp search against the bypass model and ts_heatsink_limit_bypassed.
                    TOTAL_JUNCT_TEMP = calc_bypass_inline_flc(Flc_control_value_for_reducingInerationTimebypass, rjc1, cjc1, rch, cch, rha, cha, vto, rt, form_factor, tj, tamb, start_duration, start_freq, scale_factor, duty_cycle, stop_duration, scale_factor_stop);
                    hsStartTemp_bypass = TOTAL_JUNCT_TEMP;
                    real_heatsink_temp = Math.Round(hsStartTemp_bypass, 3);

                    if (real_heatsink_temp < tj)
                    {
                        junctTemp = real_heatsink_temp;
                    }
                    else
                    {
                        Flc_control_value_for_reducingInerationTimebypass -= 1;
                        break;
                    }
                    if ((final_iterated_control_for_stopping_infinit_loop += 1L) > 9000000L)
                    {
                        break;
                    }
                }
                while (((real_heatsink_temp < tj) && (ts_heatsink_limit_bypassed < 105.0)));
                final_value = (scale_factor * Flc_control_value_for_reducingInerationTimebypass);
                analysed_value = (vto / form_factor) * final_value + (rt * (final_value * final_value));
                full_load_power = analysed_value;

                final_flc = Flc_control_value_for_reducingInerationTimebypass;
            }

            // Parsed again from the name, so a name containing 0287E gets its digits here even
            // though current_model_number was set to 0.
            modelNumber = convertModelNameToModelNumber(modelName);

            // Both tabs scale the same way: model numbers up to 276 keep full_load_power, 277 to
            // 580 double it, and above 580 leave it unchanged.
            if (tabNumber == 0)
            {
                if (modelNumber <= 580)
                {
                    if (modelNumber <= 276)
                    {
                        full_load_power *= 1;
                    }
                    else
                    {
                        full_load_power *= 2;
                    }
                }
            }
            else
            {
                if (modelNumber <= 580)
                {
                    if (modelNumber <= 276)
                    {
                        full_load_power *= 1;
                    }
                    else
                    {
                        full_load_power *= 2;
                    }
                }
            }

            resultFLC = final_flc;
            // The snapshot takes ambient from the AmbientTemp property, not from the tamb argument
            // the thermal search used.
            derating_duty_cycle = duty_cycle;
            derating_amb_temp = amb_temp;
            derating_modelNumber = modelNumber;
            derating_Bypassed = Bypassed;
            derating_percent100_60c_busbarcarry_limit = percent100_60c_busbarcarry_limit;
            derating_full_load_flc = resultFLC;

            full_load_I = resultFLC;
            return resultFLC;
        }

        /// <summary>
        /// Lowers an FLC for duty above 50 percent or ambient above 40, using the snapshot from the
        /// last calc_max_flc_lv2012 and carry limits picked by model number. Models outside the
        /// fixed list come back unchanged, and a derated value below
        /// derating_percent100_60c_busbarcarry_limit is raised to that limit, so the result can
        /// exceed the input.
        /// </summary>
        public double calc_derating(double FLC_result_after_compare_and_lowest_rate)
        {
            double result = FLC_result_after_compare_and_lowest_rate; // a model without derating data keeps its FLC
            double duty_derating = 0.0;
            string[] SixHundredAndThreeModels = { "1220", "1025", "1170", "830", "735", "835", "940", "1070", "1230", "1250", "590", "667", "839", "979", "1134", "629", "564", "387", "287", "202", "503", "444", "315", "233", "163" };
            int i = 0;

            double get_left_over_output = 0.0;
            double flc_above_100_duty = 0.0;
            double get_hot_carry_capacity = 0.0;
            double derating_per_duty = 0.0;

            // No derating only when duty is at most 50 and ambient at most 40; either one above is
            // enough to continue.
            if (derating_duty_cycle <= 50 & derating_amb_temp <= 40)
            {
                result = FLC_result_after_compare_and_lowest_rate;
            }
            else
            {
                double carry_limit_100_duty = 0.0;
                double carry_limit_50_duty = 0.0;
                // Groups are matched by substring of the model number's decimal text, in this
                // order, so the first group containing one of its strings wins; no match leaves
                // the 50 percent limit at 0.
                if (derating_modelNumber.ToString().Contains("1220") || derating_modelNumber.ToString().Contains("1134") || derating_modelNumber.ToString().Contains("629") || derating_modelNumber.ToString().Contains("503"))
                {
                    carry_limit_50_duty = 990.0;
                }
                else if (derating_modelNumber.ToString().Contains("1170") || derating_modelNumber.ToString().Contains("979") || derating_modelNumber.ToString().Contains("564") || derating_modelNumber.ToString().Contains("444"))
                {
                    carry_limit_50_duty = 890.0;
                }
                else if (derating_modelNumber.ToString().Contains("1025") || derating_modelNumber.ToString().Contains("839") || derating_modelNumber.ToString().Contains("387") || derating_modelNumber.ToString().Contains("315"))
                {
                    carry_limit_50_duty = 725.0;
                }
                else if (derating_modelNumber.ToString().Contains("830") || derating_modelNumber.ToString().Contains("667") || derating_modelNumber.ToString().Contains("287") || derating_modelNumber.ToString().Contains("233"))
                {
                    carry_limit_50_duty = 620.0;
                }
                else if (derating_modelNumber.ToString().Contains("735") || derating_modelNumber.ToString().Contains("590") || derating_modelNumber.ToString().Contains("202") || derating_modelNumber.ToString().Contains("163"))
                {
                    carry_limit_50_duty = 610.0;
                }

                // The 100 percent limits follow the live Bypassed property, not derating_Bypassed.
                // The last five groups set a limit only when bypassed; unbypassed they stay 0.
                if (derating_modelNumber.ToString().Contains("1220") || derating_modelNumber.ToString().Contains("1134") || derating_modelNumber.ToString().Contains("629") || derating_modelNumber.ToString().Contains("503"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1370.0;
                    }
                    else
                    {
                        carry_limit_100_duty = 637.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("1170") || derating_modelNumber.ToString().Contains("979") || derating_modelNumber.ToString().Contains("564") || derating_modelNumber.ToString().Contains("444"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1280.0;
                    }
                    else
                    {
                        carry_limit_100_duty = 582.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("1025") || derating_modelNumber.ToString().Contains("839") || derating_modelNumber.ToString().Contains("387") || derating_modelNumber.ToString().Contains("315"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1169.0;
                    }
                    else
                    {
                        carry_limit_100_duty = 421.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("830") || derating_modelNumber.ToString().Contains("667") || derating_modelNumber.ToString().Contains("287") || derating_modelNumber.ToString().Contains("233"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 940.0;
                    }
                    else
                    {
                        carry_limit_100_duty = 436.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("735") || derating_modelNumber.ToString().Contains("590") || derating_modelNumber.ToString().Contains("202") || derating_modelNumber.ToString().Contains("163"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 835.0;
                    }
                    else
                    {
                        carry_limit_100_duty = 426.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("1250"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1130.0;
                    }

                }
                else if (derating_modelNumber.ToString().Contains("1230"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1120.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("1070"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 1040.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("835"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 835.0;
                    }
                }
                else if (derating_modelNumber.ToString().Contains("940"))
                {
                    if (Bypassed)
                    {
                        carry_limit_100_duty = 940.0;
                    }
                }

                int isArrayContainsmodelNumber = 0;
                // Exact string match, unlike the substring tests above; i ends at the array length
                // when nothing matches.
                for (i = 0; i < SixHundredAndThreeModels.Length && !(SixHundredAndThreeModels[i] == derating_modelNumber.ToString()); i++) ;
                if (i < SixHundredAndThreeModels.Length)
                {
                    isArrayContainsmodelNumber = 1;
                }

                // Only listed models are derated; others keep the input FLC.
                if (isArrayContainsmodelNumber == 1)
                {
                    if (Bypassed)
                    {
                        // Bypassed units get no duty term (duty_derating is still 0), only the
                        // ambient derating in calc_duty_derated.
                        get_left_over_output = calc_duty_derated(FLC_result_after_compare_and_lowest_rate, duty_derating, derating_amb_temp, derating_duty_cycle, carry_limit_100_duty, carry_limit_50_duty);
                        if (get_left_over_output < derating_percent100_60c_busbarcarry_limit)
                        {
                            result = derating_percent100_60c_busbarcarry_limit;
                        }
                        else
                        {
                            result = get_left_over_output;
                        }
                    }
                    else
                    {
                        // Up to 50 percent duty the duty term is 0, so only ambient can lower the
                        // result.
                        if (derating_duty_cycle <= 50)
                        {
                            get_left_over_output = calc_duty_derated(FLC_result_after_compare_and_lowest_rate, duty_derating, derating_amb_temp, derating_duty_cycle, carry_limit_100_duty, carry_limit_50_duty);
                            if (get_left_over_output < derating_percent100_60c_busbarcarry_limit)
                            {
                                result = derating_percent100_60c_busbarcarry_limit;
                            }
                            else
                            {
                                result = get_left_over_output;
                            }
                        }
                        else
                        {
                            double generalsumlt = 0.0;

                            // Model numbers without a case leave the threshold at 0, so the whole
                            // FLC counts as excess.
                            switch (derating_modelNumber)
                            {
                                case 735: generalsumlt = 586.0; break;
                                case 590: generalsumlt = 586.0; break;
                                case 830: generalsumlt = 586.0; break;
                                case 667: generalsumlt = 586.0; break;
                                case 1025: generalsumlt = 581.0; break;
                                case 839: generalsumlt = 581.0; break;
                                case 1170: generalsumlt = 722.0; break;
                                case 979: generalsumlt = 722.0; break;
                                case 1220: generalsumlt = 767.0; break;
                                case 1134: generalsumlt = 767.0; break;  
                            }

                            // Only current above the threshold is derated by duty, spread evenly
                            // over 50 to 100 percent. Example model 1170 (722), FLC 800, duty 80:
                            // excess 78, 1.56 per percent, 30 points over 50 remove 46.8.
                            flc_above_100_duty = (FLC_result_after_compare_and_lowest_rate - generalsumlt);

                            get_hot_carry_capacity = 0.0;
                            if (flc_above_100_duty < 0.0)
                            {
                                get_hot_carry_capacity = 0.0;
                            }
                            else
                            {
                                get_hot_carry_capacity = flc_above_100_duty;
                            }

                            derating_per_duty = get_hot_carry_capacity / 50.0;

                            duty_derating = (derating_duty_cycle - 50.0) * derating_per_duty;

                            // Passes the live amb_temp, not derating_amb_temp; they match unless
                            // AmbientTemp changed after calc_max_flc_lv2012.
                            get_left_over_output = calc_duty_derated(FLC_result_after_compare_and_lowest_rate, duty_derating, amb_temp, derating_duty_cycle, carry_limit_100_duty, carry_limit_50_duty);
                            if (get_left_over_output < derating_percent100_60c_busbarcarry_limit)
                            {
                                result = derating_percent100_60c_busbarcarry_limit;
                            }
                            else
                            {
                                result = get_left_over_output;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Subtracts duty_derating, then, above 40 degrees, a per-degree loss times (amb_temp -
        /// 40). Each per-degree rate is one tenth of how far the current exceeds a carry limit;
        /// bypassed units use only the 100 percent limit, unbypassed ones interpolate between the
        /// 50 and 100 percent rates by duty.
        /// </summary>
        public double calc_duty_derated(double calculated_FLC, double duty_derating, double amb_temp, double duty_cycle, double AC_carry_limit_100_duty, double AC_carry_limit_50_duty)
        {

            double left_over_output = calculated_FLC - duty_derating;
            double ambientduty_derating = 0;
            double hotambientduty_derating = 0;

            // At or below 40 degrees only the duty term applies.
            if (amb_temp <= 40)
            {
                ambientduty_derating = left_over_output;
            }
            else
            {
                double derating_per_degree_100_duty = 0;
                if (Bypassed)
                {
                    // Example bypassed, limit 1280, FLC 1400: (1400 - 1280) / 10 = 12 per degree,
                    // so 45 degrees removes 60 A.
                    if (calculated_FLC < AC_carry_limit_100_duty)
                    {
                        derating_per_degree_100_duty = 0.0;
                    }
                    else
                    {
                        derating_per_degree_100_duty = (calculated_FLC - AC_carry_limit_100_duty) / 10.0;
                    }
                }
                else
                {
                    // Unbypassed, the 100 percent rate uses the smaller of FLC and the per-model
                    // threshold; models without a case get threshold 0, so check_ampflc is 0 for
                    // any positive FLC.
                    double generalsumlt = 0.0;

                    switch (derating_modelNumber)
                    {
                        case 735: generalsumlt = 586.0; break;
                        case 590: generalsumlt = 586.0; break;
                        case 830: generalsumlt = 586.0; break;
                        case 667: generalsumlt = 586.0; break;
                        case 1025: generalsumlt = 581.0; break;
                        case 839: generalsumlt = 581.0; break;
                        case 1170: generalsumlt = 722.0; break;
                        case 979: generalsumlt = 722.0; break;
                        case 1220: generalsumlt = 767.0; break;
                        case 1134: generalsumlt = 767.0; break;  
                    }

                    double check_ampflc = 0.0;
                    if (calculated_FLC < generalsumlt)
                    {
                        check_ampflc = calculated_FLC;
                    }
                    else
                    {
                        check_ampflc = generalsumlt;
                    }

                    if (check_ampflc < AC_carry_limit_100_duty)
                    {
                        derating_per_degree_100_duty = 0.0;
                    }
                    else
                    {
                        derating_per_degree_100_duty = (check_ampflc - AC_carry_limit_100_duty) / 10.0;
                    }
                }

                if (!Bypassed)
                {
                    double derating_per_degree_50_duty = 0.0;
                    if (calculated_FLC < AC_carry_limit_50_duty)
                    {
                        derating_per_degree_50_duty = 0.0;
                    }
                    else
                    {
                        derating_per_degree_50_duty = (calculated_FLC - AC_carry_limit_50_duty) / 10.0;
                    }

                    // The rate is linear in duty: the 100 percent value at duty 100, the 50
                    // percent value at 50, continuing on the same line below 50. Example model
                    // 1170, FLC 800, limits 582 and 890, threshold 722: rate100 14, rate50 0,
                    // slope -0.28, duty 80 gives 8.4 per degree, 84 A off at 50 degrees.
                    double derating_per_degree_per_duty = (derating_per_degree_50_duty - derating_per_degree_100_duty) / 50.0;
                    double derating_per_degree = derating_per_degree_100_duty + derating_per_degree_per_duty * (100.0 - duty_cycle);
                    hotambientduty_derating = derating_per_degree * (amb_temp - 40.0);
                }
                else
                {
                    hotambientduty_derating = derating_per_degree_100_duty * (amb_temp - 40.0);
                }
                // left_over_output already includes the duty reduction, so both add up: 800 - 46.8
                // - 84 = 669.2 in the example.
                ambientduty_derating = left_over_output - hotambientduty_derating;
            }
            return ambientduty_derating;
        }

        /// <summary>
        /// Returns ambient plus the modelled rise of a bypassed unit at running current flc_arms
        /// after ten start cycles. Heatsink-to-ambient and case-to-heatsink rises carry from cycle
        /// to cycle, while the single junction-to-case stage is heated only by the current start.
        /// It also stores the larger of the first and last heatsink peaks in
        /// ts_heatsink_limit_bypassed.
        /// </summary>
        public double calc_bypass_inline_flc(double flc_arms, double rjc1, double cjc1, double rch, double cch, double rha, double cha, double vto, double rt, double form_factor, double tjmax_limit, double ambiant_temp, double start_duration, double starts_per_hour, double scale_factor, double duty_cycle, double stop_time, double stop_scale_factor)
        {
            // Idle seconds per cycle: 10 starts per hour with 20 s starts gives (3600 - 200) / 10
            // = 340; 0 starts per hour gives positive infinity.
            double time_betweeen_starts = (3600.0 - starts_per_hour * start_duration) / starts_per_hour;

            double start_scaler = scale_factor * flc_arms;
            double start_power = vto / form_factor * start_scaler + rt * (start_scaler * start_scaler);

            // Altitude scaling is applied before any time constant is formed.
            rha = CheckRthha(rha);

            // with a stop ramp the time between starts is split before and after the stop
            double cooling_before_stop = stop_time == 0.0 ? time_betweeen_starts : time_betweeen_starts / 2.0;
            // With stop_time 0 the stop step adds no heat, since 1 - exp(0) is 0, and no cooling
            // follows it.
            double cooling_after_stop = stop_time == 0.0 ? 0.0 : time_betweeen_starts / 2.0;

            // Models whose number exactly equals one of these strings heat with half the start
            // power.
            string[] half_power_models = { "352", "397", "410", "550", "580", "579", "527", "410", "323", "287" };
            int list_index_set = 0;
            int i;
            for (i = 0; i < half_power_models.Length && !(half_power_models[i] == current_model_number.ToString()); i++) ;
            if (i < half_power_models.Length)
            {
                list_index_set = 1;
            }

            double half_start_power = start_power / 2.0;
            double heating_power = 0;
            if (list_index_set == 1)
            {
                heating_power = half_start_power;
            }
            else
            {
                heating_power = start_power;
            }

            double stop_scaler = stop_scale_factor * flc_arms;
            double stop_power = (vto / form_factor * stop_scaler + rt * (stop_scaler * stop_scaler));

            double ha_temp = 0.0;
            double ch_temp = 0.0;
            double ha_start = 0.0;
            double ch_start = 0.0;
            double jc_start = 0.0;
            double first_ha_start = 0.0;
            double last_ha_stop = 0.0;

            for (int cycle = 1; cycle <= 10; cycle++)
            {
                // Step response of an RC stage: R*P*(1 - exp(-t/RC)) added to what remains from
                // the last cycle. Example R 0.1, C 1000, t 20 s, P 2000: tau 100 s, 200 * (1 -
                // e^-0.2) ≈ 36.3 degrees.
                ha_start = (1.0 - Math.Exp(-start_duration / (rha * cha))) * (rha * heating_power) + ha_temp;
                ch_start = (1.0 - Math.Exp(-start_duration / (rch * cch))) * (rch * heating_power) + ch_temp;
                // This stage starts from zero every cycle, so only the current start's heating
                // counts.
                jc_start = (1.0 - Math.Exp(-start_duration / (rjc1 * cjc1))) * (rjc1 * heating_power);
                if (cycle == 1)
                {
                    first_ha_start = ha_start;
                }
                // Leaving before the cooling of cycle 10 makes the returned rises the tenth
                // start's peaks.
                if (cycle == 10)
                {
                    break;
                }

                double ha_cooled = Math.Exp(-cooling_before_stop / (rha * cha)) * ha_start;
                double ch_cooled = Math.Exp(-cooling_before_stop / (rch * cch)) * ch_start;
                double ha_stop = (1.0 - Math.Exp(-stop_time / (rha * cha))) * (rha * stop_power) + ha_cooled;
                double ch_stop = (1.0 - Math.Exp(-stop_time / (rch * cch))) * (rch * stop_power) + ch_cooled;
                last_ha_stop = ha_stop;

                ha_temp = Math.Exp(-cooling_after_stop / (rha * cha)) * ha_stop;
                ch_temp = Math.Exp(-cooling_after_stop / (rch * cch)) * ch_stop;
            }

            // first_ha_start is the heatsink peak after the first start and last_ha_stop the one
            // after the ninth stop; the higher one, plus ambient, becomes the limit the caller
            // tests.
            ts_heatsink_limit_bypassed = Math.Max(ambiant_temp + first_ha_start, ambiant_temp + last_ha_stop);

            return ambiant_temp + (ha_start + ch_start + jc_start);
        }

        /// <summary>
        /// Returns ambient plus the modelled peak junction temperature of an unbypassed unit at
        /// running current flc_arms. Heatsink-to-ambient and case-to-heatsink stages cycle through
        /// start, run, stop and off for eight cycles, and five junction-to-case stages add start
        /// heating from zero. It stores the highest heatsink rise at start, run or stop in
        /// ts_heatsink_limit_nonbypassed.
        /// </summary>
        public double calc_nonbypass_inline_flc(double flc_arms, double rjc1, double rjc2, double rjc3, double rjc4, double rjc5, double cjc1, double cjc2, double cjc3, double cjc4, double cjc5, double rch, double cch, double rha, double cha, double vto, double rt, double form_factor, double tjmax_limit, double ambiant_temp, double start_duration, double starts_per_hour, double scale_factor, double duty_cycle, double stop_time, double stop_scale_factor)
        {
            // Cycle length in seconds; 6 starts per hour gives 600.
            double Number_ofstart_duration = 3600.0 / starts_per_hour;
            double percentag_duty_cycle = duty_cycle / 100.0;

            double start_scaler = scale_factor * flc_arms;
            double start_power = vto / form_factor * start_scaler + (rt * (start_scaler * start_scaler));
            // Running loss uses flc_arms itself; start and stop losses use it times their scale
            // factors.
            double run_power = vto / form_factor * flc_arms + (rt * (flc_arms * flc_arms));
            double stop_scaler = flc_arms * stop_scale_factor;
            double stop_power = vto / form_factor * stop_scaler + (rt * (stop_scaler * stop_scaler));
            // Running time is the on-part of the cycle less the start, and the remainder is off
            // time. Example 600 s cycle, duty 50, start 20 s: run 280 s, off 300 s.
            double normalrunning_duty_cycle = (Number_ofstart_duration * percentag_duty_cycle) - start_duration;
            double normalrunning_residual_time = Number_ofstart_duration - start_duration - normalrunning_duty_cycle;

            rha = CheckRthha(rha);

            double ha_temp = 0.0;
            double ch_temp = 0.0;
            double ha_start = 0.0;
            double ch_start = 0.0;
            double ha_run = 0.0;
            double ha_stop = 0.0;

            for (int cycle = 1; cycle <= 8; cycle++)
            {
                ha_start = (1.0 - Math.Exp(-start_duration / (rha * cha))) * (rha * start_power) + ha_temp;
                ch_start = (1.0 - Math.Exp(-start_duration / (rch * cch))) * (rch * start_power) + ch_temp;
                // Leaving after heating in cycle 8 makes ha_start and ch_start the eighth start's
                // peaks, while ha_run and ha_stop come from cycle 7.
                if (cycle == 8)
                {
                    break;
                }

                // During running the start rise decays while the running loss builds its own rise,
                // both over normalrunning_duty_cycle.
                double ha_before_run = Math.Exp(-normalrunning_duty_cycle / (rha * cha)) * ha_start;
                double ch_before_run = Math.Exp(-normalrunning_duty_cycle / (rch * cch)) * ch_start;
                ha_run = (1.0 - Math.Exp(-normalrunning_duty_cycle / (rha * cha))) * (rha * run_power) + ha_before_run;
                double ch_run = (1.0 - Math.Exp(-normalrunning_duty_cycle / (rch * cch))) * (rch * run_power) + ch_before_run;

                double ha_before_stop = Math.Exp(-stop_time / (rha * cha)) * ha_run;
                double ch_before_stop = Math.Exp(-stop_time / (rch * cch)) * ch_run;
                ha_stop = (1.0 - Math.Exp(-stop_time / (rha * cha))) * (rha * stop_power) + ha_before_stop;
                double ch_stop = (1.0 - Math.Exp(-stop_time / (rch * cch))) * (rch * stop_power) + ch_before_stop;

                ha_temp = Math.Exp(-normalrunning_residual_time / (rha * cha)) * ha_stop;
                ch_temp = Math.Exp(-normalrunning_residual_time / (rch * cch)) * ch_stop;
            }

            double jc5_start = 0.0;
            // A zero resistance or capacitance leaves out the fifth junction stage; the other four
            // are always evaluated.
            if (!(rjc5 == 0.0 | cjc5 == 0.0))
            {
                jc5_start = (1.0 - Math.Exp(-start_duration / (rjc5 * cjc5))) * (rjc5 * start_power);
            }
            double jc4_start = (1.0 - Math.Exp(-start_duration / (rjc4 * cjc4))) * (rjc4 * start_power);
            double jc3_start = (1.0 - Math.Exp(-start_duration / (rjc3 * cjc3))) * (rjc3 * start_power);
            double jc2_start = (1.0 - Math.Exp(-start_duration / (rjc2 * cjc2))) * (rjc2 * start_power);
            double jc1_start = (1.0 - Math.Exp(-start_duration / (rjc1 * cjc1))) * (rjc1 * start_power);

            // Peak heatsink rise over start, run and stop, plus ambient; calc_max_flc_lv2012 stops
            // raising current once this reaches 105.
            ts_heatsink_limit_nonbypassed = Math.Max(ambiant_temp + ha_run, Math.Max(ambiant_temp + ha_stop, ambiant_temp + ha_start));

            return ambiant_temp + (ha_start + ch_start + jc4_start + jc3_start + jc2_start + jc1_start + jc5_start);
        }

        #endregion

        #region helpers

        private int CurrentModelSelected(int paramModelNumber)
        {
            int CurrentsetModel;
            CurrentsetModel = paramModelNumber;
            return CurrentsetModel;
        }

        /// <summary>
        /// Multiplies heatsink-to-ambient resistance by a factor that grows with altitude in
        /// 500-unit bands; up to and including 1000 it is unchanged, and a band edge such as 1500
        /// takes the higher band's factor. Example altitude 3200, rthha 0.1: 0.1 * 1.379 ≈ 0.138.
        /// </summary>
        private double CheckRthha(double rthha)
        {
            double rthha_check = rthha;
            if (altitude >= 5500)
                rthha_check = rthha * 1.9277;
            if (5000 <= altitude && altitude < 5500)
                rthha_check = rthha * 1.9277000427246094;
            if (4500 <= altitude && altitude < 5000)
                rthha_check = rthha * 1.7469999790191650;
            if (4000 <= altitude && altitude < 4500)
                rthha_check = rthha * 1.6010999679565430;
            if (3500 <= altitude && altitude < 4000)
                rthha_check = rthha * 1.4800000190734863;
            if (3000 <= altitude && altitude < 3500)
                rthha_check = rthha * 1.3789999485015869;
            if (2500 <= altitude && altitude < 3000)
                rthha_check = rthha * 1.2924000024795532;
            if (2000 <= altitude && altitude < 2500)
                rthha_check = rthha * 1.2577999830245972;
            if (1500 <= altitude && altitude < 2000)
                rthha_check = rthha * 1.1527999639511108;
            if (1000 < altitude && altitude < 1500)
                rthha_check = rthha * 1.0957000255584717;
            return rthha_check;
        }

        private double calc_start_power(double vto, double rt)
        {
            // Example full_load_I 100, start_ratio 3, vto 1, rt 0.001: 300/2.2 ≈ 136.4 plus
            // 100^2*9*0.001*91.86/144 ≈ 57.4, about 193.8 W.
            return full_load_I * start_ratio * vto / 2.2 + (full_load_I * full_load_I * start_ratio * start_ratio * rt * 91.86 / (120.0 + 12.0 * (start_ratio - 1.0)));
        }

        private double calc_run_power(double vto, double rt)
        {
            if (!bypassed)
                return full_load_I * vto / 2.2 + (full_load_I * full_load_I * rt / 2.0);
            else
                return 0;
        }

        private double calc_start_junct_temp(double rthjc, double rthch)
        {
            // hs_temp is a rise above ambient, so ambient is added once here.
            return power_start * rthjc + power_start * rthch + hs_temp + amb_temp;
        }

        private double CalcHsOffTemp(double rthha, double mass)
        {
            // Cools the stop rise toward 0 over off_time with time constant rthha*mass*900; e.g.
            // rthha 0.1 and mass 10 give 900 s, so 900 s off leaves e^-1 ≈ 37 percent.
            return hsStopTemp * Math.Exp(-off_time / (rthha * mass * 900.0));
        }

        private double CalcHsStartTemp(double rthha, double mass)
        {
            // First-order approach from the off rise toward the steady rise power_start*rthha over
            // start_time, with the same time constant.
            return hsOffTemp + (1.0 - Math.Exp(-start_time / (rthha * mass * 900.0))) * (power_start * rthha - hsOffTemp);
        }

        private double CalcStopPower(double vto, double formFactor, double stopCurrent, double rt)
        {
            double stopPower = vto / formFactor * stopCurrent + rt * Math.Pow(stopCurrent, 2.0);
            return stopPower;
        }

        private double CalcStopCurrent(double vto, double  formFactor, double rt, double pair_power, double start_scaleFactor, double stop_scaleFactor)
        {
            // Inverts the loss formula for pair_power as power_to_full_load_FLC does, then moves
            // the current from start scale to stop scale.
            double current = ((-vto / formFactor + Math.Sqrt(4.0 * rt * pair_power + Math.Pow((vto / formFactor), 2.0))) / (2.0 * rt)) / start_scaleFactor * stop_scaleFactor;
            return current;
        }

        private double CalcHeating(double initInput, double duration, double rxx, double cxx, double pav, int nscr)
        {
            double firstPart = initInput;
            // One RC heating step for nscr devices, added to initInput.
            double secondPart = (1.0 - Math.Exp(-duration / (rxx * cxx))) * (rxx * pav * nscr);

            double sum = firstPart + secondPart;
            return sum;
        }

        private double CalsCooling(double timeBetweenStarts, double rxx, double cxx, double fromHeating)
        {
            double seconds;

            // Unbypassed, the time is first rounded to whole seconds by Convert.ToInt32.
            if (Bypassed)
                seconds = Math.Exp(-timeBetweenStarts / (rxx * cxx));
            else
                seconds = Math.Exp(-Convert.ToInt32(timeBetweenStarts) / (rxx * cxx));

            double sum = seconds * fromHeating;
            return sum;
        }

        private double CalcHsRunTemp(double rthha, double mass)
        {
            return hsStartTemp + (1.0 - Math.Exp(-run_time / (rthha * mass * 900.0))) * (power_run * rthha - hsStartTemp);
        }

        private double CalcHsStopTemp(double rthha, double mass)
        {
            // The stop phase heats with power_start, approaching power_start*rthha from the run
            // rise.
            return hsRunTemp + (1.0 - Math.Exp(-stop_time / (rthha * mass * 900.0))) * (power_start * rthha - hsRunTemp);
        }

        /// <summary>
        /// Highest heatsink temperature allowed at start: tj less the start-loss drop across all
        /// three resistances, with start loss computed as in calc_start_power but for maxFLC and
        /// the given start_ratio.
        /// </summary>
        public double CalcMaxHsStartTemp(double vto, double rt, double rthjc, double rthch, double rthha, double tj, double maxFLC, double start_ratio)
        {
            const double rtMultiplier = 91.86;
            const double form_factor = 2.2;
            const double firstTerm = 120.0;
            const double secondPart = 12.0;
            const double minusPart = 1.0;
            double start_power = ((maxFLC * start_ratio * vto / form_factor) + (maxFLC * maxFLC * start_ratio * start_ratio * rt * rtMultiplier / (firstTerm + secondPart * (start_ratio - minusPart))));
            double result = tj - start_power * (rthjc + rthch + rthha);
            return result;
        }

        public double CalcMaxHsRunTemp(double vto, double rt, double rthjc, double rthch, double tj, double maxFLC)
        {
            const double multiplier = 0.000013;
            // Running loss taken as maxFLC squared times 0.000013; 500 A gives 3.25 W.
            double run_power = maxFLC * maxFLC * multiplier;
            double result = tj - run_power * (rthjc + rthch);
            return result;
        }

        public double CalcNormHsRunTemp(double vto, double rt, double rthha, double tj, double maxFLC, double amb_temp)
        {
            // Same running-loss formula as calc_run_power but without the bypass check, so a
            // bypassed unit still gets a loss here.
            double run_power = maxFLC * vto / 2.2 + maxFLC * maxFLC * rt / 2.0;
            return amb_temp + run_power * rthha;
        }

        private double check_continuous_current(double vto, double rt, double tj, double rthha, double rthjc,
            double rthch)
        {
            double rth_total;
            // Cuts full_load_I by 1 percent per pass until the steady running temperature (running
            // loss times the three resistances, plus ambient) is below tj + 0.1. The test uses the
            // value computed before the cut, so a temperature between tj and tj + 0.1 is cut once
            // and then accepted.
            do
            {
                power_run = calc_run_power(vto, rt);
                rth_total = power_run * (rthha + rthjc + rthch) + amb_temp;
                if (rth_total > tj) full_load_I *= 0.99;
            }
            while (!(rth_total < tj + 0.1));
            return full_load_I;
        }

        private void check_rms_current(double rms_current, double av_current)
        {
            // Keeps full_load_I*start_ratio/2 within rms_current; e.g. rms_current 300 with ratio
            // 3 caps FLC at 200.
            if (full_load_I * start_ratio / 2.0 > rms_current) full_load_I = rms_current * 2.0 / start_ratio;
        }

        public int CalculateOffTime(int dutyCycle, double startFreq)
        {
            double duty = dutyCycle / 100.0;
            // Seconds off per start when the non-duty part of the hour is shared by all starts;
            // duty 50 with 6 starts gives 300, truncated to an int.
            return (int)((3600.0 - 3600.0 * duty) / startFreq);
        }

        public string GetPowerResult(double modelPd, double FLC)
        {
            double  modelResult;
            // Start-and-stop share: power_start over (start + stop) seconds per start times starts
            // per hour, averaged over the hour and multiplied by 6.
            double totalStartInterval = power_start * 6.0 * (start_time + stop_time) * start_freq / 3600.0;
            // The running share covers the hour less the start, stop and off time of every start.
            double totalRunInterval = power_run * 6.0 * (3600.0 - start_freq * (start_time + stop_time) - start_freq * off_time) / 3600.0;
            modelResult = totalStartInterval + totalRunInterval;

            // Lower bound: 6 times the running loss plus one start-and-stop's energy spread over
            // the hour.
            if (modelResult < 6.0 * (power_run + (start_time + stop_time) * power_start / 3600.0))
            {
                modelResult = 6.0 * (power_run + (start_time + stop_time) * power_start / 3600.0);
            }

            // Adds a 10 percent margin, then the model's own loss modelPd; formatted to one
            // decimal in the current culture.
            modelResult = modelResult * 1.1 + modelPd;
            return (modelResult).ToString("F1");
        }

        public string GetIECResult(double FLCresult)
        {
            string iec = null;
            
            if (!bypassed)
            {
                // Inside delta the printed current is (FLC + 0.5) * 1.5 - 0.5 rounded, so 100
                // gives 150.25, shown as 150. The on-load figure is (3600 - off_time*start_freq)
                // cast to int and integer-divided by 36: off 300 s with 6 starts gives 50, so the
                // string reads 150 A: AC53a: 3.0-10: 50-6.
                if (inside_delta_checked)
                    iec =
                        (((FLCresult + 0.5) * 3.0 / 2.0 - 0.5).ToString("F0"))
                        
                        + " A: AC53a: " + start_ratio.ToString("F1") + "-" + start_time + ": " +
                        (int)(3600.0 - off_time * start_freq) / 36 + "-" + start_freq;
                else
                    iec = FLCresult.ToString("F0") + " A: AC53a: " + start_ratio.ToString("F1") + "-" + start_time + ": " +
                             (int)(3600.0 - off_time * start_freq) / 36 + "-" + start_freq;
            }
            else
            {
                // Bypassed strings use AC53b with off time 3600/start_freq - start_time truncated;
                // 6 starts with a 10 s start gives 590.
                if (sixWire && inside_delta_checked)
                {
                    iec = (((FLCresult + 0.5) * 3.0 / 2.0 - 0.5).ToString("F0")) + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time +
                          ": " + (int)(3600.0 / start_freq - start_time);
                }
                else if (ModelNumberRG == 287)
                {
                    // For model numbers 287 and 323 the printed current is the stored full_load_I
                    // rather than the FLCresult argument.
                    iec = full_load_I.ToString("F0") + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time+ ": " +
                            (int)(3600.0 / start_freq - start_time);
                }
                else if (ModelNumberRG == 323)
                {
                    iec = full_load_I.ToString("F0") + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time + ": " +
                            (int)(3600.0 / start_freq - start_time);
                }
                else
                    iec = FLCresult.ToString("F0") + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time + ": " +
                           (int)(3600.0 / start_freq - start_time);
            }
            return iec;
        }

        private int convertModelNameToModelNumber(string theName)
        {
            int modelAmp = 0;
            
            // Names longer than 14 characters or empty map to 0, which the size bands in
            // calc_max_flc_lv2012 treat as at most 276; a null name throws on Length.
            if (theName.Length > 14 || theName == "")
            {
                modelAmp = 0;
            }
            else
            {
                string modifiedModelName;
                string neat_check;
                int checkModelName;
            
                // Takes the text after the first '-' and drops the final character, so X-412Q
                // gives 412; without a '-' the whole name less its last character is used.
                modifiedModelName = theName.Substring(theName.IndexOf("-") + 1, theName.Length - theName.IndexOf("-") - 2);
                // First run of digits; if there is none, Value is empty and int.Parse throws
                // FormatException.
                neat_check = Regex.Match(modifiedModelName, @"\d+").Value;
                checkModelName = int.Parse(neat_check);
                modelAmp = checkModelName;
            }
            return modelAmp;
        }

        public int convert_to_whole_number(string flcValue_from_MotorWizard)
        {
            // Rounds by adding 0.5 and truncating: 12.5 gives 13 and 12.4 gives 12, while -2.7
            // becomes -2.2 and truncates to -2. Parsing follows the current culture.
            int base_check = (int)(Convert.ToDouble(flcValue_from_MotorWizard) + 0.5);
            return base_check;
        }

        #endregion
    }
}
