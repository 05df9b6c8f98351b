using System.Reflection;

[assembly: AssemblyVersion("7.23.1")]
