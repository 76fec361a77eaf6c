/*
 * One result value for a lab investigation, naming the test parameter and its parameter value,
 * with result text and a comment.
 */
namespace Fensatix.Core
{
    public interface ILabResultItem
    {
        IMedLabInvestigation LabInvestigation { get; set; }
        ITestParameter TestParameter { get; set; }
        ITestParameterValue TestParameterValue { get; set; }
        string Result { get; set; }
        string Comment { get; set; }
    }
}
