// CowCard's licence is PocketTester's: the one class PocketTester.License (002 AboutForm.cs), which reads
// Demo.xml on the storage card. CowCard's write permission is its FullPermission.
global using License = PocketTester.License;
