using NetworkAdapterSetup;

[assembly: AssemblyInfo("Comments")]
