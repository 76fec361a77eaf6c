/*
 * Kinds of vital sign; Temprature is 0 and so the default.
 */
namespace Fensatix.Core;

public enum VitalSignType
{
    Temprature, BP, PR, RR, BMI, Weight
}
