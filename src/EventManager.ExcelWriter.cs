/*
 * Writes the rows and cells of an XML spreadsheet through the shared xmlWriter field, putting
 * every element and attribute in the workbook namespace. Each public write method throws
 * NotSupportedException while xmlWriter is null, so writing is possible only after the writer is
 * opened and before it is closed. A row is a WriteStartRow call, then cell calls, then
 * WriteEndRow. Every cell passes through WriteCell, which writes a Cell element with an optional
 * StyleID and an optional typed Data child. WriteExcelAutoStyledCell chooses the style and the
 * data type from the runtime type of the value.
 */
using System;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class EventManager
    {
        /// <summary>
        /// The row and cell half of the XML spreadsheet writer: rows and cells are written in the
        /// namespace of the workbook that WriteStartDocument opens, and each styled cell refers to
        /// one of the five styles that WriteStyles defines.
        /// </summary>
        public partial class ExcelWriter
        {
            /// <summary>
            /// WriteCell writes a member's name as the StyleID value. Renaming a member therefore
            /// changes the StyleID of every cell that uses it.
            /// </summary>
            public enum CellStyle
            {
                General,
                Number,
                DateTime,
                Currency,
                ShortDate
            }

            /// <summary>
            /// The namespace is looked up again on every read. Each Row, Cell and Data element and
            /// each StyleID and Type attribute uses it.
            /// </summary>
            private static string WorkbookNamespace
            {
                get { return StringResources.StringLookup.GetString(37446); }
            }

            /// <summary>
            /// Close is called only while xmlWriter is set, so disposing a writer that has none
            /// does nothing.
            /// </summary>
            public void Dispose()
            {
                if (xmlWriter != null)
                {
                    Close();
                }
            }

            /// <summary>
            /// The Row stays open until WriteEndRow, and each cell written before then becomes its
            /// child.
            /// </summary>
            public void WriteStartRow()
            {
                if (xmlWriter == null)
                {
                    throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
                }
                xmlWriter.WriteStartElement("Row", WorkbookNamespace);
            }

            public void WriteEndRow()
            {
                if (xmlWriter == null)
                {
                    throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
                }
                // WriteEndElement closes the innermost open element. Each call must therefore pair
                // with a WriteStartRow, and any cell must already be closed, which WriteCell does
                // itself.
                xmlWriter.WriteEndElement();
            }

            /// <summary>
            /// A null style leaves out the StyleID attribute. The value is always typed as String.
            /// </summary>
            public void WriteExcelUnstyledCell(string value)
            {
                WriteCell(null, "String", value);
            }

            /// <summary>
            /// Numbers, amounts and dates keep their type and get the matching style; anything else
            /// is written as text, and an empty value as an empty cell.
            /// </summary>
            public void WriteExcelAutoStyledCell(object value)
            {
                // A value that HasValue rejects becomes a Cell with the General style and no Data
                // child.
                if (!HasValue(value))
                {
                    WriteCell(CellStyle.General, null, null);
                }
                else if (value is DateTime)
                {
                    DateTime date = (DateTime)value;
                    // A value at exactly midnight gets ShortDate, and one at 09:30 gets DateTime.
                    // The fixed invariant format has no fractional seconds or offset, and its
                    // separators do not depend on the server culture.
                    WriteCell(date.TimeOfDay == TimeSpan.Zero ? CellStyle.ShortDate : CellStyle.DateTime, "DateTime", date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                }
                else if (value is decimal)
                {
                    // Decimal is tested before the other numeric types, so amounts get Currency.
                    // With the invariant culture, 12.50m is written as "12.50" with a dot.
                    WriteCell(CellStyle.Currency, "Number", ((decimal)value).ToString(CultureInfo.InvariantCulture));
                }
                else if (value is int || value is long || value is short || value is byte || value is double || value is float)
                {
                    WriteCell(CellStyle.Number, "Number", Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    // Any other type is written as its ToString text, so true becomes the String
                    // "True".
                    WriteCell(CellStyle.General, "String", value.ToString());
                }
            }

            /// <summary>
            /// With a null type the Cell is written empty and the value is ignored. A null style
            /// leaves out the StyleID.
            /// </summary>
            private void WriteCell(CellStyle? style, string type, string value)
            {
                if (xmlWriter == null)
                {
                    throw new NotSupportedException(StringResources.StringLookup.GetString(37538));
                }
                xmlWriter.WriteStartElement("Cell", WorkbookNamespace);
                if (style.HasValue)
                {
                    xmlWriter.WriteAttributeString("StyleID", WorkbookNamespace, style.Value.ToString());
                }
                if (type != null)
                {
                    xmlWriter.WriteStartElement("Data", WorkbookNamespace);
                    xmlWriter.WriteAttributeString("Type", WorkbookNamespace, type);
                    xmlWriter.WriteString(value);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }
    }
}
