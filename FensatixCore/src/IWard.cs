/*
 * A ward with daily charges and a replaceable, mutable list of beds.
 */
using Fensatix.Core;
using System.ComponentModel;

namespace Fensatix.Core;

public interface IWard : IBusinessObject, INotifyPropertyChanged
{
    List<IHospitalBed> Beds { get; set; }
    decimal DailyCharges { get; set; }
}
