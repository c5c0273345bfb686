/*
 * Marks a service as used by mobile terminal, terminal, both or neither.
 */
namespace TALVARIO.PEI.Container
{
	public enum ServiceProfile
	{
		MobileTerminal, Terminal, Both, Neither
	}
}
