/*
 * Describes one start duty on a calculator, then derives results for one starter model from it.
 * The model's maximum full-load current (flc) feeds the derated current and the dissipated power,
 * and the derated current feeds the IEC result. The duty properties must be set in order, because
 * each later one reads earlier ones.
 */
using System;
using System.Collections.Generic;
using StarterCalculations;

// One start duty for one starter, as the starter-selection program would ask for it.
// The thyristor thermal data below is made up for the example; it is not any real starter's.
var calculator = new MaxFlcCalculator();
calculator.StartFrequency = 10;
calculator.StartRatio = 3.5;
calculator.StartTime = 15;
calculator.StopTime = 0;
// Reads StartFrequency, so it must come after StartFrequency is set.
calculator.OffTime = calculator.CalculateOffTime(50, calculator.StartFrequency);
// One cycle lasts 3600 / 10 = 360 s, and the run time is what remains after the start, stop and
// off times.
calculator.RunTime = 3600 / calculator.StartFrequency - calculator.StartTime - calculator.StopTime - calculator.OffTime;
calculator.AmbientTemp = 45;

var models = new List<string> { "ST-0163B", "ST-0202B", "ST-0233B", "ST-0287B", "ST-0315B" };
string model = "ST-0287B";

// This argument is 360 - 15 = 345 s, not RunTime.
double flc = calculator.calc_max_flc_lv2012(0, calculator.StartTime, calculator.StopTime, 3600 / calculator.StartFrequency - calculator.StartTime, calculator.StartRatio, 0, calculator.AmbientTemp,
    0.06, 0, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 125, 2.2, 0, 0, 0, 0, 0, false, model, 300, calculator.StartFrequency, 0, models, 50,
    0.005, 0.01, 0.02, 0.025, 0, 0.1, 1, 5, 20, 0, 0);
double derated = calculator.calc_derating(flc);
// The power is computed at the flc found above.
double power = calculator.calculatePowerDissipated(0, calculator.StartTime, calculator.StopTime, 3600 / calculator.StartFrequency - calculator.StartTime, calculator.StartRatio, 0, calculator.AmbientTemp,
    0.06, 0, 0.02, 50, 0.1, 5000, 0.9, 0.0005, 125, 2.2, 0, 0, 0, 0, 0, false, model, flc, calculator.StartFrequency, 0, models, 50);

Console.WriteLine($"Maximum FLC (LV2012): {flc} A");
Console.WriteLine($"Derated FLC: {derated:F1} A");
Console.WriteLine($"Power dissipated: {power:F1} W");
// The IEC result uses the derated current, not the raw flc.
Console.WriteLine($"IEC rating: {calculator.GetIECResult(derated)}");
