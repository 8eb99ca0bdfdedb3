/*
 * Single change code, zero, which MemoryModel passes to Notify after trimming memory.
 */
namespace Alririo.Empowering.ePerformance.Models
{
	#region MemoryOptionUpdate enumeration
	public enum MemoryOptionUpdate
	{
		MemoryUsageChange = 0,
	}
	#endregion
}
