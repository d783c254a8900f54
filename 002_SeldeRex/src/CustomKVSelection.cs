using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gemstone.Diagnostics;
using Gemstone.Numeric.EE;
using Gemstone.Timeseries;
using Gemstone.Timeseries.Adapters;

namespace SeldeRex
{
    /// <summary>
    /// Prirero SCADA Calc CUSTOM_KV_SELECTION (CGKV)
    /// Selects first good/replaced KV input above 50% of nominal voltage, else last input.
    /// </summary>
    [Description("Prirero SCADA Calc CUSTOM_KV_SELECTION (CGKV): Selects first good/replaced KV input above 50% of nominal voltage, else last input.")]
    public class CustomKVSelection : SCADACalcBase
    {
        public override IReadOnlyList<string> EMSNames => ["CGKV"];
        public override int MinimumArgumentCount => 2;
        /// <summary>
        /// At least one input plus the output, with no upper limit on alternates.
        /// </summary>
        public override int MaximumArgumentCount => int.MaxValue;

        // Input order matters: the first qualifying input in configured order is
        // selected, so the inputs are not treated as commutative.
        public override bool CommutativeVariableInputs => false;
        public override IReadOnlyList<ArgumentSlot> GetArgumentLayout(int populatedSlotCount)
        {
            ArgumentSlot[] slots = new ArgumentSlot[populatedSlotCount];
            slots[0] = new ArgumentSlot(1, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Distinguished, "kv_alternate", "KV");
            // Middle slots are the repeatable alternates. The first slot is distinguished and the
            // last slot is always the output.
            for (int i = 1; i < populatedSlotCount - 1; i++)
                slots[i] = new ArgumentSlot(2, SlotDirection.Input, SignalType.ALOG, SlotArityRole.Repeatable, "kv_alternate", "KV");
            slots[populatedSlotCount - 1] = new ArgumentSlot(3, SlotDirection.Output, SignalType.ALOG, SlotArityRole.Fixed, "selected", "SEL");
            return slots;
        }


        [ConnectionStringParameter]
        [DefaultValue("")]
        [Description("Defines comma-delimited nominal KV values, one per analog input, used for the 50%-of-nominal threshold check.")]
        public string NominalKVs { get; set; } = "";

        private double[] m_nominalKVs = [];

        /// <summary>
        /// Parses a comma-delimited list of doubles. Empty / whitespace input returns
        /// an empty array. Throws <see cref="InvalidOperationException"/> on any individual
        /// token that fails <see cref="double.TryParse(string, out double)"/>.
        /// </summary>
        internal static double[] ParseDoubleList(string? setting)
        {
            if (string.IsNullOrWhiteSpace(setting))
                return [];

            // Empty tokens are dropped, so "115,,230" parses as two values. The token count in the
            // error message counts only the values accepted so far.
            string[] tokens = setting.Split(',', StringSplitOptions.RemoveEmptyEntries);
            List<double> values = new(tokens.Length);

            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i].Trim();
                if (token.Length == 0)
                    continue;

                // Parsing uses the current culture. A configured list therefore has to match that
                // culture's decimal separator.
                if (!double.TryParse(token, out double value))
                    throw new InvalidOperationException($"{nameof(NominalKVs)} entry #{values.Count + 1} (\"{token}\") is not a valid floating-point number.");

                values.Add(value);
            }

            return values.ToArray();
        }

        public override void Initialize()
        {
            base.Initialize();

            m_nominalKVs = ParseDoubleList(NominalKVs);

            // Without nominals, every input passes the threshold, and the first good or replaced
            // input is selected.
            if (m_nominalKVs.Length == 0)
            {
                OnStatusMessage(MessageLevel.Warning, $"{nameof(NominalKVs)} not configured — 50%-of-nominal threshold check is disabled; selection falls back to first good/replaced input.");
                return;
            }

            // A mismatched count stops initialization, so index i below always has a nominal
            // value.
            if (m_nominalKVs.Length != InputMeasurementKeys.Length)
                throw new InvalidOperationException($"{nameof(NominalKVs)} count ({m_nominalKVs.Length:N0}) does not match input measurement count ({InputMeasurementKeys.Length:N0}); supply one nominal-KV value per analog input.");
        }

        protected override void OnProcessMeasurements(IEnumerable<IMeasurement> measurements)
        {
            int lastIndex = InputMeasurementKeys.Length - 1;
            MeasurementKey lastInputKey = InputMeasurementKeys[lastIndex];

            // The last input's value and flags are the default result when no input qualifies,
            // whatever its quality.
            double value = GetValue(lastInputKey);
            MeasurementStateFlags flags = GetStateFlags(lastInputKey);
            bool thresholdCheck = (m_nominalKVs.Length != 0);

            for (int i = 0; i < InputMeasurementKeys.Length; i++)
            {
                MeasurementKey kvKey = InputMeasurementKeys[i];

                // Nominal-KV values are per-input, so each input is checked against
                // its own nominal value.
                if (thresholdCheck)
                {
                    double nominal = m_nominalKVs[i];
                    // A nominal of zero or less gives 0%, so that input is always skipped. Example:
                    // |60| against nominal 115 gives about 52.2%, so it passes.
                    double pctOfNominal = nominal > 0.0D
                        ? Math.Abs(GetValue(kvKey)) / nominal * 100.0D
                        : 0.0D;

                    if (pctOfNominal < 50.0D)
                        continue;
                }

                // An input is selected only if it both clears the threshold and has good or
                // replaced quality. The first such input in configured order wins.
                if (IsQualityGood(kvKey) || IsReplaced(kvKey))
                {
                    value = GetValue(kvKey);
                    flags = GetStateFlags(kvKey);
                    break;
                }
            }

            PublishResult(value, flags);
        }
    }
}
