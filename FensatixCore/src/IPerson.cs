/*
 * Basic contact fields shared by people: first and other names, address, phone, email.
 */
namespace Fensatix.Core
{
    public interface IPerson
    {
        string FirstName { get; set; }
        string OtherNames { get; set; }
        string Address { get; set; }
        string Phone { get; set; }
        string Email { get; set; }
    }
}
