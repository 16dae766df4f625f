/*
 * Builds a three-column text table (Item, Value, Note) with one row per gas-board reading, and
 * refreshes its Value column from a GasBoardLiveData snapshot. NewDataTable creates the rows in a
 * fixed order with empty values. UpdateDataRows then finds each row by its Item text and writes a
 * formatted value. The Item_ constants connect the two steps: a value lands only when the constant
 * used for the update equals the Item text written at creation. The class keeps no state, so the
 * caller owns the table and must create it with NewDataTable before updating it.
 */
using System;
using System.Data;

using IXVOTRA.BLL.Controller.Gas.Board;

namespace IXVOTRA.BLL.Gas
{
    static class GasControlDataTable
    {
        #region -----Attributes-----

        /// <summary>
        /// Each constant is both the text shown in the Item column and the key matched by the row
        /// filter. Renaming one changes both at once. The constants must stay distinct, because a
        /// lookup uses only the first matching row.
        /// </summary>
        public const string Item_ControlStatus = "ControlStatus";
        public const string Item_CtrlStatusChangingProgress = "Progress";
        public const string Item_CurrentCtrlModuleIndex = "CtrlModuleIndex";
        public const string Item_ModulesStatus = "ModulesStatus";
        public const string Item_CtrllingPressureType = "PressureType";
        public const string Item_Target = "Target";
        public const string Item_Pressure = "Pressure";
        public const string Item_IPMH = "IPM-H";
        public const string Item_IPML = "IPM-L";
        public const string Item_PSupply = "PSupply";
        public const string Item_VSupply = "VSupply";
        public const string Item_EPM = "EPM";
        public const string Item_BPM = "BPM";
        public const string Item_VIn = "Vin";
        public const string Item_VOut = "Vout";
        public const string Item_PumpPWM = "Pump pwm";
        public const string Item_DO1 = "DO1";
        public const string Item_DO2 = "DO2";
        public const string Item_DI = "DI";
        public const string Item_FrontDoorOpenedStatus = "FrontDoor";
        public const string Item_SwitchStatusByte = "SwitchStatus";
        public const string Item_SwitchAction = "SwitchAction";
        public const string Item_ExternalVentValve = "Ext Vent Valve";


        #endregion

        

        

        /// <summary>
        /// Every row starts with an empty Value, so the grid shows blanks until the first
        /// UpdateDataRows call. The order of the AddDataRow calls below sets the display order;
        /// rows are never sorted.
        /// </summary>
        public static DataTable NewDataTable()
        {
            DataTable dt = new DataTable();
            // Type.GetType("System.String") resolves to the string type, so all three columns hold
            // text. Numbers are formatted before they are stored.
            dt.Columns.Add("Item", System.Type.GetType("System.String"));
            dt.Columns.Add("Value", System.Type.GetType("System.String"));
            dt.Columns.Add("Note", System.Type.GetType("System.String"));

            AddDataRow(dt, GasControlDataTable.Item_ControlStatus, "", "Control Status");
            AddDataRow(dt, GasControlDataTable.Item_CtrlStatusChangingProgress, "", "Execute Progress：0~100");
            // The Note strings are only read by people; no code parses them, so their bit and
            // index descriptions are not enforced here.
            AddDataRow(dt, GasControlDataTable.Item_CurrentCtrlModuleIndex, "", "0:Auto; 1:IPMH; 2:IPML; 3:EPM)");
            AddDataRow(dt, GasControlDataTable.Item_ModulesStatus, "", "BIT0:IPMH, BIT1:IPML, BIT2:EPM, BIT3:BPM, BIT4: PSupply, BIT5: VSupply");

            AddDataRow(dt, GasControlDataTable.Item_CtrllingPressureType, "", "Current pressure type");
            AddDataRow(dt, GasControlDataTable.Item_Target, "", "Target Pressure,kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_Pressure, "", "Current Pressure,kPa, G/A");

            AddDataRow(dt, GasControlDataTable.Item_IPMH, "", "High PM Pressure,kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_IPML, "", "Low PM Pressure,kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_PSupply, "", "PSupply,kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_VSupply, "", "VSupply,kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_EPM, "", "External PM Pressure, kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_BPM, "", "Barometric Pressure, kPa, Abs");

            AddDataRow(dt, GasControlDataTable.Item_VIn, "", "Vin valve, 0-1");
            AddDataRow(dt, GasControlDataTable.Item_VOut, "", "Vout valve, 0-1");
            AddDataRow(dt, GasControlDataTable.Item_PumpPWM, "", "Pump PWM, 0-1");
            AddDataRow(dt, GasControlDataTable.Item_DO1, "", "DO1, ");
            AddDataRow(dt, GasControlDataTable.Item_DO2, "", "DO2, ");
            AddDataRow(dt, GasControlDataTable.Item_DI, "", "DI status");
            AddDataRow(dt, GasControlDataTable.Item_FrontDoorOpenedStatus, "", "Front Door Opened status");

            AddDataRow(dt, GasControlDataTable.Item_SwitchStatusByte, "", "Switch status by electrical level, 0:low, 1:high");
            AddDataRow(dt, GasControlDataTable.Item_SwitchAction, "", "Switch action value, kPa, G/A");
            AddDataRow(dt, GasControlDataTable.Item_ExternalVentValve, "", "External Vent valve status, (0~1)");

            return dt;
        }


        /// <summary>
        /// Appends the row at the end of the table, which is why the call order in NewDataTable
        /// decides the row order.
        /// </summary>
        private static void AddDataRow(DataTable dt, string itemText, string valueText, string noteText)
        {
            DataRow row = dt.NewRow();
            row["Item"] = itemText;
            row["Value"] = valueText;
            row["Note"] = noteText;
            dt.Rows.Add(row);
        }


        private static DataRow Select(DataTable dt, string rowItemName)
        {
            // Single quotes in the name are doubled so the filter stays a valid string literal,
            // for example O'Ring becomes 'O''Ring'. A null name concatenates as empty and yields
            // Item='', which none of the rows built above match.
            DataRow[] rows = dt.Select("Item='" + rowItemName?.Replace("'", "''") + "'");
            // Returns null when nothing matches; when several rows share an Item text, only the
            // first is returned.
            if (rows == null || rows.Length == 0) return null;
            return rows[0];
        }


        /// <summary>
        /// Uses the same filter as Select. An unknown name is silently ignored, and no row is added
        /// for it.
        /// </summary>
        private static void UpdateDataRow(DataTable dt, string rowItemName, string rowValueText)
        {
            DataRow[] rows = dt.Select("Item='" + rowItemName?.Replace("'", "''") + "'");
            if (rows != null && rows.Length > 0)
            {
                rows[0]["Value"] = rowValueText;
            }
        }

        /// <summary>
        /// Writes all rows from a single snapshot. liveData is dereferenced on every line, so it
        /// must not be null. Each call runs one filter query per item, 23 in all.
        /// </summary>
        public static void UpdateDataRows(DataTable dt, GasBoardLiveData liveData)
        {
            // Plain ToString calls format numbers with the current culture, so the decimal
            // separator can differ between machines.
            UpdateDataRow(dt, GasControlDataTable.Item_ControlStatus, liveData.CtrlStatus.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_CtrlStatusChangingProgress, liveData.CtrlExecutingProgress.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_CurrentCtrlModuleIndex, liveData.CurrentCtrlModuleIndex.ToString());
            // The X2 format gives uppercase hex padded to at least two digits. For example, a
            // status of 5 is shown as "0x05", which sets bits 0 and 2 (IPMH and EPM in the Note).
            UpdateDataRow(dt, GasControlDataTable.Item_ModulesStatus, string.Format("0x{0:X2}", liveData.ModulesStatus));

            UpdateDataRow(dt, GasControlDataTable.Item_CtrllingPressureType, liveData.CtrllingPressureType.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_Target, liveData.Target.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_Pressure, liveData.Pressure.ToString());

            UpdateDataRow(dt, GasControlDataTable.Item_IPMH, liveData.HighPMPressure_kPa.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_IPML, liveData.LowPMPressure_kPa.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_PSupply, liveData.PSupply_kPa.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_VSupply, liveData.VSupply_kPa.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_EPM, liveData.ExtPMPressure_kPa.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_BPM, liveData.BPMPressure_kPa_Abs.ToString());

            UpdateDataRow(dt, GasControlDataTable.Item_VIn, liveData.VIn.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_VOut, liveData.VOut.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_PumpPWM, liveData.PumpPWM.ToString());
            UpdateDataRow(dt, GasControlDataTable.Item_DO1, string.Format("0x{0:X2}", liveData.DO1));
            UpdateDataRow(dt, GasControlDataTable.Item_DO2, string.Format("0x{0:X2}", liveData.DO2));
            UpdateDataRow(dt, GasControlDataTable.Item_DI, string.Format("0x{0:X2}", liveData.DI));
            // The boolean is shown as a word rather than True or False.
            UpdateDataRow(dt, GasControlDataTable.Item_FrontDoorOpenedStatus, liveData.IsFrontDoorOpened ? "Open" : "Close");
            UpdateDataRow(dt, GasControlDataTable.Item_SwitchStatusByte, string.Format("0x{0:X2}", liveData.SwitchStatusByte));
            UpdateDataRow(dt, GasControlDataTable.Item_SwitchAction, liveData.SwitchActionValue.ToString());
            // "0.##" keeps at most two decimals and drops trailing zeros: 0.5 shows as "0.5",
            // 0.333 as "0.33" and 1 as "1".
            UpdateDataRow(dt, GasControlDataTable.Item_ExternalVentValve, string.Format("{0:0.##}", liveData.ExternalVentValveOpenedRatio));
        }
    }
}
