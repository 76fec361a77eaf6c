/*
 * An application user extended with clinical details: a consultant flag, specialty, fees,
 * follow-up fees, title, qualification and department. Each one notifies through SetProperty.
 * Specialty and qualification start empty, while title starts null.
 */
using System;

namespace Fensatix.Core;

public class Clinician : ApplicationUser, IClinician
{
	private bool isConsultant;
	private string specialty = string.Empty;
	private decimal fees;
	private decimal followUpFees;
	private string title;
	private string qualification = string.Empty;
	private Department department;


	public Clinician(string firstname, string email, string othernames = null, int createdby = 0) :
		base(firstname, email, othernames, createdby)
	{
	}

    public override string Name
    {
        // Title prefixes the base name. A null or empty title leaves a leading space that Trim
        // removes, so the result is just the base name.
        get => (Title + " " + base.Name).Trim();
    }
    public bool IsConsultant
	{
		get => isConsultant;
		set => SetProperty(value, ref isConsultant);
	}
	
	public string Specialty
	{
		get => specialty;
		set => SetProperty(value, ref specialty);
	}

	public decimal Fees
	{
		get => fees;
		set => SetProperty(value, ref fees);
	}

	public decimal FollowUpFees
	{
		get => followUpFees;
		set => SetProperty(value, ref followUpFees);
	}

	public string Title
	{
		get => title;
		set => SetProperty(value, ref title);
	}

	public string Qualification
	{
		get => qualification;
		set => SetProperty(value, ref qualification);
	}

	public Department Department
	{
		get => department;
		set => SetProperty(value, ref department);
	}
}
