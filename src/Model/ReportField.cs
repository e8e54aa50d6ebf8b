namespace OBMEVAN.Data.Model
{
    /// <summary>
    /// A field shown by a custom report: a row of ReportField.
    /// </summary>
    public class ReportField
    {
        public int CRId { get; set; }
        public string TableName { get; set; }
        public string FieldName { get; set; }
        public int ShowIndex { get; set; }
    }
}
