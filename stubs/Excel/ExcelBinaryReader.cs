// Stand-in for the .xls reader's Excel.ExcelBinaryReader: hands the work on to the NuGet package ExcelDataReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace Excel
{
    public class ExcelBinaryReader
    {
        class Sheet
        {
            public string name;
            public int fieldCount;
            public List<object[]> rows = new List<object[]>();
        }

        static ExcelBinaryReader()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        List<Sheet> _sheets = new List<Sheet>();
        int _sheet;
        int _row = -1;

        public string ExceptionMessage { get; private set; }

        /// <summary>Reads every sheet of the workbook; a failure leaves no sheets and says why in ExceptionMessage.</summary>
        public void Initialize(Stream fileStream)
        {
            try
            {
                using (var reader = ExcelReaderFactory.CreateBinaryReader(fileStream, new ExcelReaderConfiguration { LeaveOpen = true }))
                {
                    do
                    {
                        var sheet = new Sheet { name = reader.Name, fieldCount = reader.FieldCount };
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = reader.GetValue(i);
                            sheet.rows.Add(row);
                        }
                        _sheets.Add(sheet);
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception e)
            {
                _sheets.Clear();
                ExceptionMessage = e.Message;
            }
        }

        Sheet Current { get { return _sheet < _sheets.Count ? _sheets[_sheet] : null; } }

        object Cell(int i)
        {
            var row = Current != null && _row >= 0 ? Current.rows[_row] : null;
            return row != null && i >= 0 && i < row.Length ? row[i] : null;
        }

        /// <summary>Loads the next row; returns false when the row loaded is the sheet's last one (or there is none).</summary>
        public bool Read()
        {
            if (Current == null || _row + 1 >= Current.rows.Count)
                return false;
            _row++;
            return _row + 1 < Current.rows.Count;
        }

        /// <summary>1-based number of the row loaded in the current sheet, 0 before the first.</summary>
        public int Depth { get { return _row + 1; } }

        public int FieldCount { get { return Current != null ? Current.fieldCount : 0; } }

        public string Name { get { return Current != null ? Current.name : null; } }

        public bool NextResult()
        {
            if (_sheet + 1 >= _sheets.Count)
                return false;
            _sheet++;
            _row = -1;
            return true;
        }

        public string GetString(int i)
        {
            var s = Convert.ToString(Cell(i));
            return Cell(i) == null ? null : s; // a blank cell is null, a cell holding an empty string is ""
        }

        public float GetFloat(int i)
        {
            return Convert.ToSingle(Cell(i));
        }

        public bool GetBoolean(int i)
        {
            return Convert.ToBoolean(Cell(i));
        }

        public void Close()
        {
            _sheets.Clear();
            _sheet = 0;
            _row = -1;
        }
    }
}
