namespace Abbyy.Connectors.Dms.ComFacade
{
    /// <summary>
    /// Maps the capture field of a full name (without row indexes) to a DMS field.
    /// </summary>
    public interface IFieldPair
    {
        string AfcField { get; }

        string DmsField { get; }
    }

    public class FieldPair : IFieldPair
    {
        public string AfcField { get; set; }

        public string DmsField { get; set; }
    }
}
