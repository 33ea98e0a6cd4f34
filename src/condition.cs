using System;

namespace DORLERO
{
	// Static methods named by "function/Name/..." conditions of a template's cond strings
	// (AGP.CheckCond looks them up by name). The templates shipped here name none.
	public class condition
	{
	}
}
