using System.Security.Principal;

namespace Fensatix.Core
{
    /// <summary>
    /// A clinician is a full application user with extra professional details.
    /// </summary>
    public interface IClinician : IApplicationUser
    {
        /// <summary>
        /// This member determines whether this person is a consultant
        /// </summary>
        bool IsConsultant { get; set; }

        /// <summary>
        /// The specialty of this consultant
        /// </summary>
        string Specialty { get; set; }

        /// <summary>
        /// The title of this consultant
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// The qualification of this consultant
        /// </summary>
        string Qualification { get; set; }

        /// <summary>
        /// The hospital department this consultant may be part of
        /// </summary>
        Department Department { get; set; }
    }
}
