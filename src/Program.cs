/*
 * Times repeated fetches of one URL and prints each response time and the average as lines
 * prefixed with <br>. Its arguments are the URL, the request count and the timeout in
 * milliseconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
namespace requestwebpage_param
{
class Program
{
public static void Main(string[] sLinkURL)
{
Console.WriteLine("Make a Web Response request by using Visual C# via node.js");
IndexOutOfRangeException ex = new IndexOutOfRangeException();
try
{
string sLink = sLinkURL[0];
int maxRequest;
int intTimeout = 0;
long lasttime;
long totaltime = 0;
// A missing or non-numeric argument throws here and jumps to the catch, so nothing is timed.
maxRequest = int.Parse(sLinkURL[1]);
intTimeout = int.Parse(sLinkURL[2]);

        Console.WriteLine("<br>URL Path: " + sLinkURL[0]); 
        Console.WriteLine("<br>Timeout: "+ sLinkURL[2] + " milliseconds"); 
        Console.WriteLine("<br>=============================================");

        for(int i=1; i <= maxRequest; i++)
        {
            var req = WebRequest.Create(sLink);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            req.Timeout=intTimeout;
            // The stopwatch stops once GetResponse returns, so the body is never read or timed; a
            // timeout throws and ends all remaining requests.
            var s = req.GetResponse().GetResponseStream();
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            lasttime = stopwatch.ElapsedMilliseconds;
            totaltime = totaltime + lasttime;
            if(s.CanRead)
            { 
                Console.Write("<br>Webpage respond in " + lasttime+ " milliseconds ("+ts+")\n");
            }
            else
            {
                if(s.CanRead==false)
                {
                    Console.Write("<br>Webpage Timeout");
                }
            }
            s.Close();
        }
        Console.WriteLine("<br>=============================================");
        Console.WriteLine("<br>Total Request: " + sLinkURL[1]);
        // Integer division truncates: 250 ms over 3 requests prints 83. A count of 0 throws and
        // lands in the catch.
        Console.WriteLine("<br>Average response time: " +(totaltime/maxRequest) +" milliseconds");
        Console.WriteLine("<br>=============================================");
    }catch (Exception e)
    {
        Console.WriteLine("<br>System Exception");
        Console.WriteLine("<br>Details: " + e.Message);
    }
    Console.ReadKey();
}
}
}
