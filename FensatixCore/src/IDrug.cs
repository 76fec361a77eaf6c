/*
 * Reference data for a drug: its indications, side effects, contraindications, maximum daily dose
 * and the drug classes it belongs to.
 */
using System.Collections.Generic;

namespace Fensatix.Core
{
    public interface IDrug : IBusinessObject, INamedBusinessObject
    {
        List<IIndication> Indications { get; set; }

        List<string> SideEffects { get; set; }

        List<string> Contraindications { get; set; }

        IDrugDose MaximumDailyDose { get; set; }

        List<string> BelongsToClass { get; set; }
    }
}
