namespace Stubs { static class HerdServer { static void Main(string[] args) { } } }
