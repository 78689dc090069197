/*
 * Extension methods on BaseCal shared by calibration code. The table helpers add DataTables built
 * from arrays to a DataSet and tag each with a TableNumber. A TransTableNumber2ArrayDelegate maps
 * that number back to the backing 2-D or 1-D array, so the Update methods edit the arrays and
 * ResetTableGenerics copies array contents back into the table. Backup and restore pairs capture
 * and reapply TRx flags on the source, baseband generator and receiver, raw attenuator and path
 * register fields, and the source frequency, so a calibration can change them and put them back.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;

using Agilent.ModularInstruments.Core.Settings;
using Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Common;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Rfio;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.Modulator;
using Agilent.MimeVia.ModuleDriver.TRxModule.Boards.BBG;
using Agilent.MimeVia.ModuleDriver.TRxModule.Source;
using Agilent.MimeVia.ModuleDriver.TRxModule.Receiver;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Source
{
    public static class BaseCalUtil
    {
        #region Operation On Table
        public static void GenerateTable<T>(this BaseCal calObject, DataSet dataSet, string name4Table, List<TableColumn> column4Table, T[,] array2Add2Dim)
        {
            DataTable dataTable4Add = dataSet.Tables.Add(name4Table);
            // Stored as the table count right after the add, so the first table added to an empty
            // set gets 1. ResetTableGenerics finds tables by this number and needs it to be unique
            // in the set.
            dataTable4Add.ExtendedProperties.Add("TableNumber", dataSet.Tables.Count);
            foreach (var item in column4Table)
            {
                // 按目前表格的架构，目前所有columns都是double(常数)大小，因为有可能原本存在的一维表格是整数(如:Rand-Phase Table)，之后要修改表格内的内容日後
                // 有可能存入double数值，此时若为整数大小，SaveTableToHardwareAndFile的存档或存到硬体均有机会发生异常
                dataTable4Add.Columns.Add(item.name, item.type);
            }
            if (array2Add2Dim != null)
            {
                for (int i = 0; i < array2Add2Dim.GetLength(0); i++)
                {
                    object[] row4Add = new object[array2Add2Dim.GetLength(1)];
                    for (int j = 0; j < array2Add2Dim.GetLength(1); j++)
                    {
                        row4Add[j] = Convert.ToDouble(array2Add2Dim[i, j]);
                    }
                    dataTable4Add.Rows.Add(row4Add);
                }
            }
        }

        /// <summary>
        /// Works like the 2-D overload, except that each element becomes a one-value row filling
        /// the first column.
        /// </summary>
        public static void GenerateTable<T>(this BaseCal calObject, DataSet dataSet, string name4Table, List<TableColumn> column4Table, T[] array2Add1Dim)
        {
            DataTable dataTable4Add = dataSet.Tables.Add(name4Table);
            dataTable4Add.ExtendedProperties.Add("TableNumber", dataSet.Tables.Count);
            foreach (var item in column4Table)
            {
                // 按目前表格的架构，目前所有columns都是double(常数)大小，因为有可能原本存在的一维表格是整数(如:Rand-Phase Table)，之后要修改表格内的内容日後
                // 有可能存入double数值，此时若为整数大小，SaveTableToHardwareAndFile的存档或存到硬体均有机会发生异常
                dataTable4Add.Columns.Add(item.name, item.type);
            }
            if (array2Add1Dim != null)
            {
                for (int i = 0; i < array2Add1Dim.GetLength(0); i++)
                {
                    dataTable4Add.Rows.Add(Convert.ToDouble(array2Add1Dim[i]));
                }
            }
        }

        /// <summary>
        /// Allocates only when the reference is null; an existing array is kept as it is, even if
        /// its length differs from the one requested. The 2-D and 3-D overloads follow the same
        /// rule.
        /// </summary>
        public static void InitialArray<T>(this BaseCal calObject, ref T[] array2Init, int len4Dim1)
        {
            if (array2Init == null)
            {
                array2Init = new T[len4Dim1];
            }
        }

        public static void InitialArray<T>(this BaseCal calObject, ref T[,] array2Init, int len4Dim1, int len4Dim2)
        {
            if (array2Init == null)
            {
                array2Init = new T[len4Dim1, len4Dim2];
            }
        }

        public static void InitialArray<T>(this BaseCal calObject, ref T[,,] array2Init, int len4Dim1, int len4Dim2, int len4Dim3)
        {
            if (array2Init == null)
            {
                array2Init = new T[len4Dim1, len4Dim2, len4Dim3];
            }
        }

        /// <summary>
        /// Overwrites the cells of table index4Table with the current array contents, replacing
        /// whatever the table cells hold. Returns false without writing when not exactly one table
        /// carries that TableNumber, or when the delegate yields neither array. When both arrays
        /// are given, the 1-D one fills column 0 first and the 2-D one then writes over it. Cells
        /// are addressed by position, so the table needs at least as many rows and columns as the
        /// arrays.
        /// </summary>
        public static bool ResetTableGenerics<T>(this BaseCal calObject, DataSet dataSet, int index4Table, TransTableNumber2ArrayDelegate<T> TransTableNumber2ArrayMethod)
        {
            bool methodResult = false;
            bool processResult = true;
            // T must be int/double/bool
            T[,] value2Reset = null;
            T[] value22Reset = null;
            IEnumerable<DataTable> dataTables4Reset = null;
            DataTable dataTable4Reset = null;
            if (processResult)
            {
                // Unboxes the property as int, so every table in the set is expected to carry an
                // int TableNumber, as GenerateTable adds.
                dataTables4Reset = dataSet.Tables.Cast<DataTable>().Where(dataTable => (int)dataTable.ExtendedProperties["TableNumber"] == index4Table);
                if (dataTables4Reset != null && dataTables4Reset.Count() == 1)
                {
                    dataTable4Reset = dataTables4Reset.ElementAt(0);
                }
                else
                {
                    processResult = false;
                }
            }
            if (processResult)
            {
                TransTableNumber2ArrayMethod(out value2Reset, out value22Reset, index4Table);
                if (value2Reset == null && value22Reset == null)
                {
                    processResult = false;
                }
            }

            if (processResult)
            {
                if (value22Reset != null)
                {
                    for (int i = 0; i < value22Reset.GetLength(0); i++)
                    {
                        dataTable4Reset.Rows[i][0] = Convert.ToDouble(value22Reset[i]);
                    }
                }
                if (value2Reset != null)
                {
                    for (int i = 0; i < value2Reset.GetLength(0); i++)
                    {
                        for (int j = 0; j < value2Reset.GetLength(1); j++)
                        {
                            dataTable4Reset.Rows[i][j] = Convert.ToDouble(value2Reset[i, j]);
                        }
                    }
                }
                methodResult = true;
            }

            return methodResult;
        }

        /// <summary>
        /// Fills every element with value, which defaults to default(T): 0 for numbers, false for
        /// bool. A null array is ignored.
        /// </summary>
        public static void ResetArray<T>(this BaseCal calObject, T[] array2Reset, T value = default(T))
        {
            if (array2Reset != null)
            {
                for (int i = 0; i < array2Reset.Length; i++)
                {
                    array2Reset[i] = value;
                }
            }
        }

        public static void ResetArray<T>(this BaseCal calObject, T[,] array2Reset, T value = default(T))
        {
            if (array2Reset != null)
            {
                for (int i = 0; i < array2Reset.GetLength(0); i++)
                {
                    for (int j = 0; j < array2Reset.GetLength(1); j++)
                    {
                        array2Reset[i, j] = value;
                    }
                }
            }
        }

        #region Update value in array
        /// <summary>
        /// Writes through the arrays the delegate returns, not through the DataTable. In this code
        /// only ResetTableGenerics copies arrays into a table, so the change shows there only after
        /// that call. Convert.ChangeType rounds to the nearest integer with ties to even for int
        /// tables, so 2.5 becomes 2 and 3.5 becomes 4. A 1-D array accepts only column 0, and a
        /// position past the end returns false.
        /// </summary>
        public static bool UpdateSingleValueFromTablesGenerics<T>(this BaseCal calObject, int tableNumber, int rowNumber, int columnNumber, double value, TransTableNumber2ArrayDelegate<T> TransTableNumber2ArrayMethod)
        {
            bool methodResult = false;
            T[,] tables = null;
            T[] tables1dim = null;
            TransTableNumber2ArrayMethod(out tables, out tables1dim, tableNumber);
            if (tables != null)
            {
                if (rowNumber < tables.GetLength(0) && columnNumber < tables.GetLength(1))
                {
                    tables[rowNumber, columnNumber] = (T)Convert.ChangeType(value, typeof(T));
                    methodResult = true;
                }
            }
            if (tables1dim != null)
            {
                if (rowNumber < tables1dim.GetLength(0) && columnNumber == 0)
                {
                    tables1dim[rowNumber] = (T)Convert.ChangeType(value, typeof(T));
                    methodResult = true;
                }
            }
            return methodResult;
        }

        /// <summary>
        /// Each element of values is cast straight to T, so it must already be boxed as exactly T;
        /// a boxed double for an int table throws InvalidCastException. values needs one entry per
        /// column, or exactly one for a 1-D array; otherwise nothing is written and false is
        /// returned.
        /// </summary>
        public static bool UpdateSingleRowFromTablesGenerics<T>(this BaseCal calObject, int tableNumber, int rowNumber, object[] values, TransTableNumber2ArrayDelegate<T> TransTableNumber2ArrayMethod)
        {
            bool methodResult = false;
            T[,] tables = null;
            T[] tables1dim = null;
            TransTableNumber2ArrayMethod(out tables, out tables1dim, tableNumber);
            if (tables != null)
            {
                if (rowNumber < tables.GetLength(0) && values.Length == tables.GetLength(1))
                {
                    for (int i = 0; i < tables.GetLength(1); i++)
                    {
                        tables[rowNumber, i] = (T)values[i];
                    }
                    methodResult = true;
                }
            }
            if (tables1dim != null)
            {
                if (rowNumber < tables1dim.GetLength(0) && values.Length == 1)
                {
                    tables1dim[rowNumber] = (T)values[0];
                    methodResult = true;
                }
            }
            return methodResult;
        }

        /// <summary>
        /// Replaces one whole column, converting each double the same way as the single-value
        /// update. values needs one entry per row, and a 1-D array takes only column 0.
        /// </summary>
        public static bool UpdateSingleColumnFromTablesGenerics<T>(this BaseCal calObject, int tableNumber, int columnNumber, double[] values, TransTableNumber2ArrayDelegate<T> TransTableNumber2ArrayMethod)
        {
            bool methodResult = false;
            T[,] tables = null;
            T[] tables1dim = null;
            TransTableNumber2ArrayMethod(out tables, out tables1dim, tableNumber);
            if (tables != null)
            {
                if (columnNumber < tables.GetLength(1) && values.Length == tables.GetLength(0))
                {
                    for (int i = 0; i < tables.GetLength(0); i++)
                    {
                        tables[i, columnNumber] = (T)Convert.ChangeType(values[i], typeof(T));
                    }
                    methodResult = true;
                }
            }

            if (tables1dim != null)
            {
                if (columnNumber == 0 && values.Length == tables1dim.GetLength(0))
                {
                    for (int i = 0; i < tables1dim.GetLength(0); i++)
                    {
                        tables1dim[i] = (T)Convert.ChangeType(values[i], typeof(T));
                    }
                    methodResult = true;
                }
            }
            return methodResult;
        }

        #endregion

        #endregion

        #region Backup&Restore Setting
        /// <summary>
        /// 整合Source和Receiver，吃Source,Receiver为物件
        /// </summary>
        /// <param name="calObject">base cal</param>
        /// <param name="source">source</param>
        /// <param name="receiver">receiver</param>
        /// <param name="trxSetting">输出trx setting</param>
        public static void BackupTRxSetting(this BaseCal calObject, SourceModule source, ReceiverModule receiver, ref TRxSetting trxSetting)
        {
            // Copies the current module property values into trxSetting, which is passed by ref so
            // the caller's variable receives them; RestoreTRxSetting writes the same fields back.
            BBG_SubModule bbg = source.BBG;
            trxSetting.m_SourceUseIFCorrection = source.UseIfCorrection;
            trxSetting.m_SourceUseOnly1TapIqMapCal = source.UseOnly1TapIqMapCal;
            trxSetting.m_SourceEnableCalFilter = source.EnableCalFilter;
            trxSetting.m_SourceUseIQMapCalOffsetCorrection = source.UseIQMapCalOffsetCorrection;
            trxSetting.m_SourceUseRfResponseCorrection = source.UseRfResponseCorrection;
            trxSetting.m_BBGUseResidualErrorCorrections = bbg.UseResidualErrorCorrections;
            trxSetting.m_BBGEnableCCTrim = bbg.EnableCCTrim;
            trxSetting.m_SourceRfChannelLock = source.RfChannelLock;
            trxSetting.m_BBGIQDriveLevel_mdB = bbg.IQDriveLevel_mdB;
            trxSetting.m_SourcePortout = source.PortOut;
            // 因OptimizeIqMap在硬体用ReceiverModule的某些设定，而BB Model里会对输出的圓定，OptimizeIqMap的FeedbackPower
            // 只抓FF0010里的Pw_Level/Pw_Exc，所以要多Backup此两参数
            trxSetting.m_ReceiverRFIOLoopback = receiver.LoopBack;
            trxSetting.m_ReceiverUseShiftIF = receiver.UseShiftIF;
        }

        /// <summary>
        /// 整合Source和Receiver，吃Source,Receiver为物件
        /// </summary>
        /// <param name="calObject">Base cal</param>
        /// <param name="source">Source</param>
        /// <param name="receiver">Receive</param>
        /// <param name="trxSetting">输入Setting</param>
        /// <param name="apply">是否Apply</param>
        public static void RestoreTRxSetting(this BaseCal calObject, SourceModule source, ReceiverModule receiver,
                                             TRxSetting trxSetting, bool apply = true)
        {
            // Receiver loopback and shift-IF are written and applied before any source field
            // changes. All source and baseband fields are then written and applied in one call.
            // With apply false only the properties are set, and calling Apply is left to the
            // caller.
            receiver.LoopBack = trxSetting.m_ReceiverRFIOLoopback;
            receiver.UseShiftIF = trxSetting.m_ReceiverUseShiftIF;
            if (apply)
            {
                ((SettingsBase)receiver).Apply();
            }
            source.UseIfCorrection = trxSetting.m_SourceUseIFCorrection;
            source.UseOnly1TapIqMapCal = trxSetting.m_SourceUseOnly1TapIqMapCal;
            source.EnableCalFilter = trxSetting.m_SourceEnableCalFilter;
            source.UseIQMapCalOffsetCorrection = trxSetting.m_SourceUseIQMapCalOffsetCorrection;
            source.UseRfResponseCorrection = trxSetting.m_SourceUseRfResponseCorrection;
            source.BBG.UseResidualErrorCorrections = trxSetting.m_BBGUseResidualErrorCorrections;
            source.BBG.EnableCCTrim = trxSetting.m_BBGEnableCCTrim;
            source.RfChannelLock = trxSetting.m_SourceRfChannelLock;
            source.BBG.IQDriveLevel_mdB = trxSetting.m_BBGIQDriveLevel_mdB;            
            source.PortOut = trxSetting.m_SourcePortout;
            if (apply)
            {
                ((SettingsBase)source).Apply(true);
            }
        }
        /// <summary>
        /// Back the Source Rf Channel Setting
        /// </summary>
        /// <param name="calObject">Cal Object</param>
        /// <param name="source">Source</param>
        /// <param name="sourceRfChannelSetting">Source Rf Channel Setting</param>
        public static void BackupSourceRfChannelSetting(this BaseCal calObject, SourceModule source, ref SourceRfChannelSetting sourceRfChannelSetting)
        {
            // Reads register field values rather than module properties, capturing the modulator
            // attenuators, the output channel selection, and the RFIO source attenuators and
            // high/low power enables as the register objects report them.
            ModulatorSubModule modulator = source.Modulator;
            RFIO_SubModule rfio = source.RFIO;
            sourceRfChannelSetting.ATT1 = modulator.Reg.RfAtten.Field(RfAttenBF.ATT1).Value;
            sourceRfChannelSetting.ATT2 = modulator.Reg.RfAtten.Field(RfAttenBF.ATT2).Value;
            sourceRfChannelSetting.OutputChannel = modulator.Reg.RfControl.Field(RfControlBF.OutputChannel).Value;
            sourceRfChannelSetting.ATT3_4 = modulator.Reg.RfAtten.Field(RfAttenBF.ATT3X).Value;
            // The RFIO register manager is cast to RFIO_SrcReg, so any other manager type throws
            // InvalidCastException here and in the restore.
            sourceRfChannelSetting.ATT5 = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.ATT5).Value;
            sourceRfChannelSetting.ATT6 = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.ATT6).Value;
            sourceRfChannelSetting.SrcRfio1HiPwrEn = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio1HiPwrEn).Value;
            sourceRfChannelSetting.SrcRfio1LoPwrEn = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio1LoPwrEn).Value;
            sourceRfChannelSetting.SrcRfio2HiPwrEn = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio2HiPwrEn).Value;
            sourceRfChannelSetting.SrcRfio2LoPwrEn = ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio2LoPwrEn).Value;
        }
        /// <summary>
        /// 恢复Source Rf Setting
        /// </summary>
        /// <param name="calObject">Cal Object</param>
        /// <param name="source">Source</param>
        /// <param name="sourceRfChannelSetting">Source Rf Channel Setting</param>
        public static void RestoreSourceRfChannelSetting(this BaseCal calObject, SourceModule source, SourceRfChannelSetting sourceRfChannelSetting)
        {
            // Writes the fields read by BackupSourceRfChannelSetting straight back with Write,
            // modulator fields first and then the RFIO control fields, without going through
            // Apply.
            ModulatorSubModule modulator = source.Modulator;
            RFIO_SubModule rfio = source.RFIO;
            modulator.Reg.RfAtten.Field(RfAttenBF.ATT1).Write(sourceRfChannelSetting.ATT1);
            modulator.Reg.RfAtten.Field(RfAttenBF.ATT2).Write(sourceRfChannelSetting.ATT2);
            modulator.Reg.RfControl.Field(RfControlBF.OutputChannel).Write(sourceRfChannelSetting.OutputChannel);
            modulator.Reg.RfAtten.Field(RfAttenBF.ATT3X).Write(sourceRfChannelSetting.ATT3_4);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.ATT5).Write(sourceRfChannelSetting.ATT5);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.ATT6).Write(sourceRfChannelSetting.ATT6);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio1HiPwrEn).Write(sourceRfChannelSetting.SrcRfio1HiPwrEn);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio1LoPwrEn).Write(sourceRfChannelSetting.SrcRfio1LoPwrEn);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio2HiPwrEn).Write(sourceRfChannelSetting.SrcRfio2HiPwrEn);
            ((RFIO_SrcReg)rfio.RegManager).Control.Field(RfioSrcControlBF.SrcRfio2LoPwrEn).Write(sourceRfChannelSetting.SrcRfio2LoPwrEn);
        }

        /// <summary>
        /// Get Source Frequency Setting
        /// </summary>
        /// <param name="calObject">Cal Object</param>
        /// <param name="source">Source</param>
        /// <param name="sourceFrequencySetting">sourceFrequencySetting</param>
        public static void BackupSourceFrequencySetting(this BaseCal calObject, SourceModule source, ref SourceFrequencySetting sourceFrequencySetting)
        {
            // Only the frequency is captured. RestoreSourceFrequencySetting sets it back and,
            // unless apply is false, applies the source.
            sourceFrequencySetting.Frequency = source.Frequency;
        }

        /// <summary>
        /// 恢复Source Frequency Setting
        /// </summary>
        /// <param name="calObject">Cal Object</param>
        /// <param name="source">Source</param>
        /// <param name="sourceFrequencySetting">sourceFrequencySetting</param>
        /// <param name="apply">是否Apply</param>
        public static void RestoreSourceFrequencySetting(this BaseCal calObject, SourceModule source, SourceFrequencySetting sourceFrequencySetting, bool apply = true)
        {
            source.Frequency = sourceFrequencySetting.Frequency;
            if (apply)
            {
                ((SettingsBase)source).Apply();
            }
        }
        #endregion
    }
}
