/*
 * Creates storage from the first argument, then persists each key=value argument and prints the
 * value read back.
 */
#:project ../src/Framework/Framework.csproj
using static Framework.Persistence;

string id = CreatePersistentStorage(args[0]);
Console.WriteLine("storage location " + id);
foreach (string arg in args[1..])
{
	string[] pair = arg.Split('=', 2);
	PersistObject(id, pair[0], pair.Length > 1 ? pair[1] : null);
	Console.WriteLine(pair[0] + " = " + GetPersistentObject(id, pair[0]));
}
