using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("TalvoNo.Tests")]
