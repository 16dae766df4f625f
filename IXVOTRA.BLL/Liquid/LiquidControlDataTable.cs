/*
 * Builds and refreshes a three-column string table (Item, Value, Note) that shows one board's live
 * readings. NewDataTable creates the columns and one row for each Item_ key, with an empty Value
 * and a fixed descriptive note. UpdateDataRows then copies each reading of a LiquidBoardLiveData
 * into the Value cell of the row whose Item text matches. Rows are found only by that text, so the
 * Item_ constants are the sole link between creating and updating. The table must come from
 * NewDataTable first, or no rows match and updates write nothing.
 */
using IXVOTRA.BLL.Controller.Liquid.Board;
using System;
using System.Data;
using System.Windows.Forms;


namespace IXVOTRA.BLL.Liquid
{
    /// <summary>
    /// LiquidControlDataView's datatable
    /// </summary>
    static class LiquidControlDataTable
    {
        /// <summary>
        /// These keys are used both when rows are added and when they are looked up, so each must
        /// be distinct; a lookup only ever takes the first row that matches.
        /// </summary>
        public const string Item_ControlStatus = "ControlStatus";
        public const string Item_CtrlStatusChangingProgress = "CtrlStatusChangingProgress";
        public const string Item_CurrentCtrlModuleIndex = "CurrentCtrlModuleIndex";
        public const string Item_ModulesStatus = "ModulesStatus";
        public const string Item_CurrentCtrlModulePressureRaw = "CurrentCtrlModulePressureRaw";
        public const string Item_CtrllingPressureType = "CtrllingPressureType";
        public const string Item_Pressure = "Pressure";
        public const string Item_Target = "Target";
        public const string Item_Pin = "Pin";
        public const string Item_Pctl = "Pctl";
        public const string Item_Piston = "Piston";
        public const string Item_ExtA = "ExtA";
        public const string Item_ExtB = "ExtB";
        public const string Item_Atmosphere = "Atmosphere";
        public const string Item_AtmReference = "AtmReference";
        public const string Item_SwitchByte = "SwitchByte";
        public const string Item_SwitchAction = "SwitchAction";
        /// <summary>
        /// This key contains spaces but still works, because the filter compares the whole quoted
        /// string against the Item cell.
        /// </summary>
        public const string Item_ExternalVentValve = "Ext Vent Valve";
        public const string Item_FrontDoorOpenedStatus = "FrontDoor";

        /// <summary>
        /// Creat a DataTable with columns: Item,Value \ Note
        /// populate is the rows of data
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable NewDataTable()
        {
            // All three columns hold strings, so readings are stored as text that has already been
            // formatted, never as numbers.
            DataTable dt = new DataTable();

            //creat columns
            dt.Columns.Add("Item", Type.GetType("System.String"));
            dt.Columns.Add("Value", Type.GetType("System.String"));
            dt.Columns.Add("Note", Type.GetType("System.String"));

            // The order of these calls fixes the order of rows on display. Every Value starts as
            // an empty string until the first UpdateDataRows call.
            AddDataRow(dt, Item_ControlStatus, "", "Measure/Vent/Contro/ProcessTest/");
            AddDataRow(dt, Item_CtrlStatusChangingProgress, "", "Executing Progress：0~100");
            AddDataRow(dt, Item_CurrentCtrlModuleIndex, "", "Control Range(0:IPMH;1:IPML;2:ExA;3:ExB)");
            AddDataRow(dt, Item_ModulesStatus, "", "BIT0:IPMH, BIT1:IPML, BIT2:EXA, BIT3:EXB");
            AddDataRow(dt, Item_CurrentCtrlModulePressureRaw, "", "Current Ctontrol Module original pressure [kPa] Filtered");
            AddDataRow(dt, Item_CtrllingPressureType, "", "Current Pressure Type");
            AddDataRow(dt, Item_Pressure, "", "Current Pressure kPa G/A");
            AddDataRow(dt, Item_Target, "", "Target Pressure kPa G/A");
            AddDataRow(dt, Item_Pin, "", "Pin [kPa]");
            AddDataRow(dt, Item_Pctl, "", "Pctl [kPa]");
            AddDataRow(dt, Item_Piston, "", "Pistion mm");
            AddDataRow(dt, Item_ExtA, "", "External Module A [kPa] not G/A");
            AddDataRow(dt, Item_ExtB, "", "Externla Module B [kPa] not G/A");
            AddDataRow(dt, Item_Atmosphere, "", "Inner barometer kPa  Abs");
            AddDataRow(dt, Item_AtmReference, "", "ATM Reference 0-None（default:100kPa）;1-OnChip（BMP388/BMP280）;2-Inner High Barometer；3-ExA；4-ExB");
            AddDataRow(dt, Item_SwitchByte, "", "Switch Status Byte:  BIT0: 0：low level；1：high level; BIT1-BIT2:  0：None；1：High；2：Low");
            AddDataRow(dt, Item_SwitchAction, "", "Switch action pressure kPa");
            AddDataRow(dt, Item_ExternalVentValve, "", "External Vent valve status, (0~1)");
            AddDataRow(dt, Item_FrontDoorOpenedStatus, "", "Front Door Opened status");

            return dt;
        }

        /// <summary>
        /// add a row of data
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="itemText">Column Item</param>
        /// <param name="valueText">Column Value</param>
        /// <param name="noteText">Column Note</param>
        private static void AddDataRow(DataTable dt, string itemText, string valueText, string noteText)
        {
            DataRow dr = dt.NewRow();
            dr["Item"] = itemText;
            dr["Value"] = valueText;
            dr["Note"] = noteText;

            dt.Rows.Add(dr);
        }

        /// <summary>
        ///  find a rows of data by column Item
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowItemName">Column Item</param>
        /// <returns>Match Row</returns>
        private static DataRow Select(DataTable dt, string rowItemName)
        {
            // Builds a filter such as Item='Pressure' and asks the table for all matching rows.
            DataRow[] arrRow = dt.Select("Item='" + rowItemName + "'");
            if (null != arrRow && arrRow.Length > 0)
            {
                return arrRow[0];
            }

            // Null means no row has that Item, so callers must check for it before using the
            // result.
            return null;
        }

        /// <summary>
        /// Update data into Value Column, by find Item
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowItemName">Find the Item</param>
        /// <param name="rowValueText">The data to update</param>
        private static void UpdateDataRow(DataTable dt, string rowItemName, string rowValueText)
        {
            // If no row carries this Item, the array is empty and the update is skipped without
            // any error.
            DataRow[] arrRow = dt.Select("Item='" + rowItemName + "'");
            if (null != arrRow && arrRow.Length > 0)
            {
                // Only the first match is written, so if a key appeared twice the later row would
                // keep its old value.
                arrRow[0]["Value"] = rowValueText;
            }
        }

        /// <summary>
        /// Update all data to the table
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="liveData">LiquidBoardLiveData</param>
        public static void UpdateDataRows(DataTable dt, LiquidBoardLiveData liveData)
        {
            // Plain ToString is used for most readings, so numbers follow the current culture's
            // default formatting.
            UpdateDataRow(dt, Item_ControlStatus, liveData.CtrlStatus.ToString());
            UpdateDataRow(dt, Item_CtrlStatusChangingProgress, liveData.CtrlExecutingProgress.ToString());
            UpdateDataRow(dt, Item_CurrentCtrlModuleIndex, liveData.CurrentCtrlModuleIndex.ToString());
            // X2 gives at least two uppercase hex digits. For example, ModulesStatus 5 becomes
            // "0x05", which has bits 0 and 2 set and so, per the note, means IPMH and EXA.
            UpdateDataRow(dt, Item_ModulesStatus, String.Format("0x{0:X2}", liveData.ModulesStatus));
            UpdateDataRow(dt, Item_CurrentCtrlModulePressureRaw, liveData.CurrentCtrlModulePressureRaw.ToString());
            UpdateDataRow(dt, Item_CtrllingPressureType, liveData.CtrllingPressureType.ToString());
            UpdateDataRow(dt, Item_Pressure, liveData.Pressure.ToString());
            UpdateDataRow(dt, Item_Target, liveData.Target.ToString());
            // The Pin row takes PumpSourcePressure and the Pctl row takes
            // SuperchargeFrontPressure, so the row keys differ from the property names.
            UpdateDataRow(dt, Item_Pin, liveData.PumpSourcePressure.ToString());
            UpdateDataRow(dt, Item_Pctl, liveData.SuperchargeFrontPressure.ToString());
            UpdateDataRow(dt, Item_Piston, liveData.PistonPosition.ToString());
            UpdateDataRow(dt, Item_ExtA, liveData.ExtAPressure.ToString());
            UpdateDataRow(dt, Item_ExtB, liveData.ExtBPressure.ToString());
            UpdateDataRow(dt, Item_Atmosphere, liveData.Atmosphere.ToString());
            UpdateDataRow(dt, Item_AtmReference, liveData.ATMReferenceType.ToString());
            // Formatted as hex so the bits can be read against the note. For example, 0x03 has bit
            // 0 set (high level), and bits 1–2 read 1, which means High.
            UpdateDataRow(dt, Item_SwitchByte, String.Format("0x{0:X2}", liveData.SwitchByte));
            UpdateDataRow(dt, Item_SwitchAction, liveData.SwitchActionValue.ToString());
            // "0.##" keeps at most two decimals and drops trailing zeros. For example, 0.456 shows
            // as "0.46" and 1 shows as "1".
            UpdateDataRow(dt, Item_ExternalVentValve, String.Format("{0:0.##}", liveData.ExternalVentValveOpenedRatio));
            // The flag is shown as the words Open or Close rather than True or False.
            UpdateDataRow(dt, Item_FrontDoorOpenedStatus, liveData.IsFrontDoorOpened ? "Open" : "Close");
        }
    }
}
