/*
 * Abstract search result bases: results carry column definitions and grouping settings, and rows
 * carry group values and untyped cell data.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public abstract class SearchResultBaseDto
    {
        public ColumnDefinitionDto[] Columns { get; set; }

        public bool Delimited { get; set; }
        public int GroupingDepth { get; set; }
    }

    public abstract class SearchResultRowBaseDto
    {
        public string[][] Groups { get; set; }
        public object[] Data { get; set; }
    }
}
