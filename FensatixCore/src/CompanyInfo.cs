/*
 * A plain holder for company identity details and receipt footer text. Every value is set by the
 * constructor and can be written afterward without any change notification.
 */
namespace Fensatix.Core;

public class CompanyInfo
{
	public string CompanyAffiliation { get; set; }
	public string CompanyName { get; set; }
	public string CompanyAddress { get; set; }
	public string CompanyPhone { get; set; }
	public string ReceiptFooter { get; set; }
	public string CompanyLogo { get; set; }

	public CompanyInfo(string companyAffiliation, string companyName, string companyAddress, string companyPhone,
		string receiptFooter, string companyLogo)
	{
		CompanyAffiliation = companyAffiliation;
		CompanyName = companyName;
		CompanyAddress = companyAddress;
		CompanyPhone = companyPhone;
		ReceiptFooter = receiptFooter;
		CompanyLogo = companyLogo;
	}
}
