// Stand-in for the velriRio.Encrypt component (outside code, not part of this library); the project calls no member of it.
namespace velriRio
{
	public class Encrypt
	{
	}
}
