using MelnoTec.Common;

// The name under which the program is installed and run as a Windows service.
[assembly: ServiceName("WeldaVik")]
