using System;

namespace PelriZa
{
	/// <summary>
	/// Read-only account details for the signed-in user. TorveFen implements it.
	/// </summary>
	public interface IAccount
	{
		string FirstName { get; }
		string LastName { get; }
		string LorvoniaId { get; }
		string OrganizationId { get; }
		string OrganizationName { get; }
		string RoleName { get; }
		string MarketType { get; }
		string Email { get; }
		string SeatCount { get; }
		DateTime LicenseExpiration { get; }
	}
}
