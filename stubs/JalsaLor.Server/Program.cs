// Stand-in for the JalsaLor back-end (not part of the app): console entry; the first argument
// (or --urls X) is the address to listen on, http://localhost:57837 by default.
using JalsaLor.Server;

string url = "http://localhost:57837";
int urlsAt = Array.IndexOf(args, "--urls");
if (urlsAt >= 0 && urlsAt + 1 < args.Length)
{
    url = args[urlsAt + 1];
}
else if (args.Length > 0)
{
    url = args[0];
}
ServerHost.Create(url).Run();
