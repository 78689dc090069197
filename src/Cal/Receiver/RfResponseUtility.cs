/*
 * Maps front-end gain states in dB to and from table indexes, and copies FEGain point lists into
 * DataSet tables with Band, Frequency and response columns. GenerateTable creates one table per
 * gain entry with empty rows and a 1-based TableNumber. FillOutTable then matches each FEGain's
 * tablenumber to that property and writes its points at row point.index. The lookup helpers find
 * or insert entries by tablenumber or point index, and GeneratePoint sets a point's fields by
 * column number in the same column order. The gain mapping gives 18, 26 and 45 for -8, 8 and
 * extended 32, the fast dynamic alignment's indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.ModularInstruments.Core.Utility;
using System.Data;
namespace Agilent.MimeVia.ModuleDriver.TRxModule.Cal.Receiver
{
  /// <summary>
    /// Utility class for Class <see cref="RfResponseAlignment"/> and <see cref="RfResponseDynamic"/> and <see cref="RfResponseFastDynamic"/>
  /// </summary>
    public static class RfResponseUtility
    {
        private const int m_NormalFEGainStates = 39;    // Old PXAs support 39 FEGainstates from -44 to 32dB
        /// <summary>
        /// This is the upper bound on valid indexes: 39 normal plus 7 extended gives 46, so indexes
        /// 39 to 45 are the extended states.
        /// </summary>
        private const int m_ExtendedFEGainStates = 46;      // New PXAs support 45 FEGainstates from -44to 32, plus extra points at 22, 24, 26, 28, 30, 16 and 32 dB

        public static bool AddFEGainToList(List<FEGain> ListFEGain, FEGain FEGainState, out List<Point> ListPoints)
        {
            // On a miss the out list stays a new empty list, not the added entry's PointList.
            ListPoints = new List<Point>();
            // Matches on tablenumber only; a hit hands back the existing entry's own PointList
            // reference, so points added to it land in that entry.
            foreach (FEGain items in ListFEGain)
                if (items.tablenumber == FEGainState.tablenumber)
                {
                    ListPoints = items.PointList;
                    return true;
                }
            // The new entry goes at the end of the caller's list.
            ListFEGain.Add(FEGainState);
            ListFEGain = ListFEGain.OrderBy(items => items.FEGainState).ToList<FEGain>();
            return false;
        }

        public static bool CheckPoint(List<Point> ListPoints, int index, out Point point)
        {
            // On a miss the out point is a fresh Point carrying only the requested index, ready to
            // be filled and passed to AddPoint.
            point = new Point();
            point.index = index;
            foreach (Point items in ListPoints)
                if (index == items.index)
                {
                    point = items;
                    return true;
                }
            return false;
        }

        public static bool AddPoint(ref List<Point> ListPoints, int index, Point point, DataTable table)
        {
            // An existing index is overwritten in place and the method returns false; the table
            // gets no new row in that case.
            for (int i = 0; i < ListPoints.Count; i++)
                if (ListPoints[i].index == index)
                {
                    ListPoints[i] = point;
                    return false;
                }
            // A new index is appended, and the list is rebuilt sorted by index and handed back
            // through ref.
            ListPoints.Add(point);
            IOrderedEnumerable<Point> sortedList = ListPoints.OrderBy(m => m.index);
            ListPoints = sortedList.ToList();

            // The row goes at the end of the table wherever the index sorts; FillOutTable later
            // rewrites rows by index.
            DataRow newRow = table.NewRow();
            newRow[0] = point.band;
            newRow[1] = point.frequency;
            newRow[2] = point.amp;
            table.Rows.Add(newRow);
            return true;
        }

        public static void GeneratePoint(ref Point point, int columnNumber,double value)
        {

            // Column numbers follow GenerateTable's order: 0 Band, 1 Frequency, 2 frequency
            // response. Any other column is ignored, and band is truncated by the int cast, e.g.
            // 2.9 becomes 2.
            switch (columnNumber)
            {
                case 0:
                    point.band = (int)value;
                    break;
                case 1:
                    point.frequency = value;
                    break;
                case 2:
                    point.amp = value;
                    break;
                default:
                    break;
            }
        }

      

        public static void FillOutTable(List<FEGain> ListFEGain, int feIndex, DataSet m_dataSet)
        {
            FEGain itemGain = ListFEGain[feIndex];     
            List<Point> ListPoints = itemGain.PointList;


            foreach (DataTable table in m_dataSet.Tables)
            {
                // Every table whose TableNumber equals this entry's tablenumber is rewritten; the
                // cast needs a boxed int, which GenerateTable stores.
                if (itemGain.tablenumber == (int)table.ExtendedProperties["TableNumber"])
                {

                    // A row-count mismatch rebuilds the table as empty rows, one per point; for
                    // example, 3 points in a 5-row table leave 3 rows.
                    if (table.Rows.Count != itemGain.PointList.Count)
                    {    
                            table.Rows.Clear();
                            for (int i = 0; i < itemGain.PointList.Count; i++)
                            {     
                                DataRow newRow = table.NewRow();
                                table.Rows.Add(newRow);
                            }
                    
                    }
              
                    for (int i = 0; i < ListPoints.Count; i++)
                    {
                        Point point = ListPoints[i];
                        // Point indexes must lie in 0 to Count-1 or Rows[row] throws; duplicate
                        // indexes overwrite one row and leave another empty.
                        int row = point.index;

                        table.Rows[row][0] = point.band;
                        table.Rows[row][1] = point.frequency;
                        table.Rows[row][2] = point.amp;                
                    }
                }
            }

            
        }
        public static void FillOutTable(List<FEGain> ListFEGain, DataSet m_dataSet)
        {
            // Each list position fills whichever table carries its tablenumber.
            for (int i = 0; i < ListFEGain.Count; i++)
            {
                FillOutTable(ListFEGain, i,  m_dataSet);
            }
        }

        public static void GenerateTable(DataSet dataSet, string tablename, FEGain feGain)
        {
            DataTable table = dataSet.Tables.Add(tablename);
            // The count is taken after the Add, so the first table in the set is number 1, the
            // second 2, and so on; FillOutTable matches tablenumber against this.
            table.ExtendedProperties.Add("TableNumber", dataSet.Tables.Count);
            table.Columns.Add("Band", typeof(double));
            table.Columns.Add("Frequency", typeof(double));
            table.Columns.Add("frequency response", typeof(double));

            // Rows are left empty, one per point, for FillOutTable to fill.
            for (int i = 0; i < feGain.PointList.Count; i++)
            {
                DataRow newRow = table.NewRow();
                table.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// calculate the Index of Gain State and judge it whether is a extended gain state
        /// </summary>
        public static int FeGainStateToIndex(int feGainState, bool isEquivState = false)
        {
            // With the flag set, only the seven extended states map, to 39 through 45; any other
            // value throws, even a valid normal state such as 0.
            if (isEquivState)
            {
                switch (feGainState)
                {
                    case 22:
                        return m_NormalFEGainStates + 0;      // 39
                    case 24:
                        return m_NormalFEGainStates + 1;      // 40
                    case 26:
                        return m_NormalFEGainStates + 2;      // 41
                    case 28:
                        return m_NormalFEGainStates + 3;      // 42
                    case 30:
                        return m_NormalFEGainStates + 4;      // 43
                    case 16:
                        return m_NormalFEGainStates + 5;      // 44
                    case 32:
                        return m_NormalFEGainStates + 6;      // 45
                    default:
                        throw new InvalidParameterException();  // Invalid Parameter
                }
            }

            // Normal states must be even and within -44 to 32. Odd values fail the modulo test,
            // negatives included, since -7 % 2 is -1.
            if ((feGainState < -44) || (feGainState > 32) || ((feGainState % 2) != 0))
                throw new InvalidParameterException();  // Invalid Parameter
            // For example, -8 gives (-8+44)/2 = 18 and 32 gives 38. Also, 22 gives 33 here but 39
            // with the flag, so the flag alone tells the two apart.
            return ((feGainState + 44) / 2);          // Valid FE Gain Index
        }

        public static int FeGainIndexToState(int feGainIndex)
        {
            bool dummy;
            // The extended flag is dropped, so indexes 33 and 39 both come back as 22 with nothing
            // to tell them apart.
            return FeGainIndexToState(feGainIndex, out dummy);
        }

        /// <summary>
        /// The Normal FEGainStates are integers from -44 to 32 dB.  
        /// The Extended FEGainStates include the Normal FEGainStates plus extra
        /// points at 22, 24, 26, 28, 30, 16 and 32dB.
        /// 
        /// Mapping Table (Input->Output(isEquivState)):
        /// 0->-44(False)     1->-42(False)     2-> -40(False)
        /// 3-> -38(False)    4->-36(False)     5-> -34(False)
        /// 6-> -32(False)    7->-30(False)     8-> -28(False)
        /// 9-> -26(False)    10->-24(False)    11-> -22(False)
        /// 12-> -20(False)   13-> -18(False)   14-> -16(False)
        /// 15-> -14(False)   16->-12(False)    17-> -10(False)
        /// 18-> -8(False)    19-> -6(False)    20-> -4(False)
        /// 21-> -2(False)    22-> 0(False)     23-> 2(False)
        /// 24-> 4(False)     25-> 6(False)     26-> 8(False)
        /// 27-> 10(False)    28-> 12(False)    29-> 14(False) 
        /// 30-> 16(False)    31-> 18(False)    32-> 20(False)
        /// 33-> 22(False)    34-> 24(False)
        /// 35-> 26(False)    36-> 28(False)    37-> 30(False)
        /// 38-> 32(False)    39-> 22(True)     40-> 24(True)
        /// 41-> 26(True)     42-> 28(True)     43-> 30(True)
        /// 44-> 16(True)     45-> 32(True)
        /// </summary>
        public static int FeGainIndexToState(int feGainIndex, out bool isEqivState)
        {
            // Valid indexes are 0 to 45; the switch below returns for every index from 39 to 45,
            // so the formula after it only serves 0 to 38.
            if ((feGainIndex < 0) || (feGainIndex >= m_ExtendedFEGainStates))
                throw new InvalidParameterException();      // Invalid Parameter

            if (feGainIndex >= m_NormalFEGainStates)
            {
                isEqivState = true;
                switch (feGainIndex)
                {
                    case (int)m_NormalFEGainStates + 0:
                        return 22;          // Extended Gain Index = 22dB
                    case (int)m_NormalFEGainStates + 1:
                        return 24;          // Extended Gain Index = 24dB
                    case (int)m_NormalFEGainStates + 2:
                        return 26;          // Extended Gain Index = 26dB
                    case (int)m_NormalFEGainStates + 3:
                        return 28;          // Extended Gain Index = 28dB
                    case (int)m_NormalFEGainStates + 4:
                        return 30;          // Extended Gain Index = 30dB
                    case (int)m_NormalFEGainStates + 5:
                        return 16;          // Extended Gain Index = 16dB
                    case (int)m_NormalFEGainStates + 6:
                        return 32;          // Extended Gain Index = 32dB
                }
            }

            isEqivState = false;
            // For example, index 26 gives 26*2-44 = 8, and index 0 gives -44.
            return ((feGainIndex * 2) - 44);          // FEGainState = (2 * n) - 44
        }

        public static string FeGainIndexToStringState(int feGainIndex)
        {
            if ((feGainIndex < 0) || (feGainIndex >= m_ExtendedFEGainStates))
                throw new InvalidParameterException();      // Invalid Parameter

            if (feGainIndex >= m_NormalFEGainStates)
            {

                // Extended indexes get a trailing asterisk, the same labels the alignment classes'
                // GetTableName uses for indexes 39 and up.
                switch (feGainIndex)
                {
                    case (int)m_NormalFEGainStates + 0:
                        return "22*";          // Extended Gain Index = 22dB
                    case (int)m_NormalFEGainStates + 1:
                        return "24*";          // Extended Gain Index = 24dB
                    case (int)m_NormalFEGainStates + 2:
                        return "26*";          // Extended Gain Index = 26dB
                    case (int)m_NormalFEGainStates + 3:
                        return "28*";          // Extended Gain Index = 28dB
                    case (int)m_NormalFEGainStates + 4:
                        return "30*";          // Extended Gain Index = 30dB
                    case (int)m_NormalFEGainStates + 5:
                        return "16*";          // Extended Gain Index = 16dB
                    case (int)m_NormalFEGainStates + 6:
                        return "32*";          // Extended Gain Index = 32dB
                }
            }

            // Normal indexes give the plain signed number, e.g. 30 gives "16", distinct from index
            // 44's "16*".
            return ((feGainIndex * 2) - 44).ToString();
        }
    }
}
