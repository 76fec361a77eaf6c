namespace Fensatix.Core;

/// <summary>
/// A patient's or an indication's age. Only the patient and indication contracts name it.
/// </summary>
public class Age
{
}
