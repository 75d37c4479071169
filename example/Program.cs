/*
 * Prints whether the user agent may fetch the page by its site's robots.txt and, given an HTML
 * file, the index and follow flags of that file's robots META tags.
 */
using System;
using System.IO;
using RobotRules;

// Usage: dotnet run --project example -- <user-agent> <page-url> [html-file]
if ( args.Length < 2 )
{
    Console.Error.WriteLine( "usage: <user-agent> <page-url> [html-file]" );
    return 1;
}

// Only the four exception kinds in the filter below become a message and exit code 1; any other
// exception propagates.
try
{
    using ( var control = new RobotControl( args[0], TimeSpan.FromMinutes( 10 ) ) )
    {
        Console.WriteLine( control.IsAllowed( new Uri( args[1] ) ) ? "allowed" : "disallowed" );

        if ( args.Length > 2 )
        {
            var strategy = control.GetStrategy( File.ReadAllText( args[2] ) );
            Console.WriteLine( "CanIndex=" + strategy.CanIndex + " CanFollow=" + strategy.CanFollow );
        }
    }

    return 0;
}
catch ( Exception e ) when ( e is RobotException || e is ArgumentException || e is UriFormatException || e is IOException )
{
    Console.Error.WriteLine( e.Message );
    return 1;
}
