using System;

namespace DORLERO
{
	/// <summary>
	/// Menu list object of the project (the menu items are in AGPVars.PROJ._Menus)
	/// </summary>
	public class AGPMenus
	{
		internal AGPMenus() { }
	}
}
