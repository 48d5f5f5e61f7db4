/*
 * Exposes four motor-driver settings as bindable properties with no backing fields: each getter
 * reads a bit field of a device register through App.TuningContext, and each setter writes the
 * field back and raises a change notification. LoadJson fills the settings from JSON and keeps the
 * current register value for a missing or unparsable entry. ResetDB writes a fixed set of defaults
 * through the same setters.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Nodes;

namespace MotorTuning
{
    public class DBDisplayFault : ObservableRecipient
    {
        public FgDivider FgDivider
        {
            get
            {
                // Reads the 2-bit field at bit 6 of register 47.
                return (FgDivider)App.TuningContext.ReadRegisterBit(47, 6, 2);
            }
            set
            {
                var tuningcontext = App.TuningContext;
                // A 2-bit field only holds 0 to 3, so a larger value such as (FgDivider)7 is
                // written as DIV5.
                if ((int)value > 3)
                {
                    value = FgDivider.DIV5;
                }
                tuningcontext.WriteI2CBit(47, 6, 2, (byte)value, false);
                OnPropertyChanged(nameof(FgDivider));
            }
        }

        public FgMultiplier FgMultiplier
        {
            get
            {
                return (FgMultiplier)App.TuningContext.ReadRegisterBit(48, 6, 2);
            }
            set
            {
                var tuningcontext = App.TuningContext;
                // Same clamp as FgDivider, for the 2-bit field at bit 6 of register 48.
                if ((int)value > 3)
                {
                    value = FgMultiplier.M4;
                }
                tuningcontext.WriteI2CBit(48, 6, 2, (byte)value, false);
                OnPropertyChanged(nameof(FgMultiplier));
            }
        }

        public KeLockLevel KeLockLevel
        {
            get
            {
                return (KeLockLevel)App.TuningContext.ReadRegisterBit(53, 4, 1);
            }
            set
            {
                var tuningcontext = App.TuningContext;
                // The field at bit 4 of register 53 is one bit wide, so any value above 1 becomes
                // KE0_75__1_5.
                if ((int)value > 1)
                {
                    value = KeLockLevel.KE0_75__1_5;
                }
                tuningcontext.WriteI2CBit(53, 4, 1, (byte)value, false);
                OnPropertyChanged(nameof(KeLockLevel));
            }
        }

        /// <summary>
        /// Like the other settings, the getter reads the device register, bit 2 of register 54.
        /// </summary>
        public bool DisableAbnormalKeDetection
        {
            get => App.TuningContext.ReadRegisterBit(54, 2, 1) == 1;
            set
            {
                var tuningcontext = App.TuningContext;
                tuningcontext.WriteI2CBit(54, 2, 1, (byte)(value ? 1 : 0), false);
                OnPropertyChanged(nameof(DisableAbnormalKeDetection));
            }
        }

        public bool LoadJson(JsonObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                object enumv;
                // A missing key becomes "", which fails to parse and reassigns the current value,
                // still causing a register write and a notification. Numeric text also parses: "9"
                // gives (FgDivider)9, which the setter writes as DIV5.
                FgDivider = Enum.TryParse(typeof(FgDivider), obj["FgDivider"]?.GetValue<string>() ?? "", out enumv) ? (FgDivider)enumv : FgDivider;
                FgMultiplier = Enum.TryParse(typeof(FgMultiplier), obj["FgMultiplier"]?.GetValue<string>() ?? "", out enumv) ? (FgMultiplier)enumv : FgMultiplier;
                KeLockLevel = Enum.TryParse(typeof(KeLockLevel), obj["KeLockLevel"]?.GetValue<string>() ?? "", out enumv) ? (KeLockLevel)enumv : KeLockLevel;
                // GetValue throws on a wrong JSON type. The catch then returns false, but
                // properties already assigned above stay written to the device.
                DisableAbnormalKeDetection = obj["DisableAbnormalKeDetection"]?.GetValue<bool>() ?? DisableAbnormalKeDetection;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void ResetDB()
        {
            // Each assignment goes through its setter, so every reset writes a register.
            FgDivider = FgDivider.DIV1;
            FgMultiplier = FgMultiplier.M1;
            KeLockLevel = KeLockLevel.KE0_5__2;
            DisableAbnormalKeDetection = false;
        }
    }
}
