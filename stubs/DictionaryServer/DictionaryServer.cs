// Stand-in for the dictionary web site that CDictionary reads. It listens on 127.0.0.1 only, on the
// port it is given, and is reached through the http_proxy setting, so that a request arrives with
// the full URL. The word after /browse/ is looked up in words.txt, and its entry is rendered as a
// page in the shape that CDictionary's markers read; a word not in the list gets a page without
// that section. Run: mono DictionaryServer.exe PORT
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DictionaryServer
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      Start(int.Parse(args[0]));
      Thread.Sleep(Timeout.Infinite);
    }

    // Serves on a background thread until the listener is stopped.
    public static TcpListener Start(int port)
    {
      TcpListener oListener = new TcpListener(IPAddress.Loopback, port);
      oListener.Start();
      new Thread(() =>
      {
        while (true)
        {
          TcpClient oClient;
          try
          {
            oClient = oListener.AcceptTcpClient();
          }
          catch (SocketException)
          {
            return;
          }
          using (oClient)
            Answer(oClient.GetStream());
        }
      }) { IsBackground = true }.Start();
      return oListener;
    }

    private static void Answer(NetworkStream stream)
    {
      StreamReader oReader = new StreamReader(stream);
      // GET http://host/browse/WORD HTTP/1.1, then the headers up to a blank line
      Uri url = new Uri(new Uri("http://127.0.0.1/"), oReader.ReadLine().Split(' ')[1]);
      while (oReader.ReadLine() != "")
      {
      }
      byte[] body = Encoding.UTF8.GetBytes(Page(url));
      byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: "
        + body.Length + "\r\nConnection: close\r\n\r\n");
      stream.Write(head, 0, head.Length);
      stream.Write(body, 0, body.Length);
    }

    private static string Page(Uri url)
    {
      string word = Uri.UnescapeDataString(url.AbsolutePath.Replace("/browse/", ""));
      string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "words.txt");
      foreach (string line in File.ReadAllLines(file))
      {
        string[] entry = line.Split('|');
        if (line.StartsWith("#") || !entry[0].Equals(word, StringComparison.OrdinalIgnoreCase))
          continue;

        StringBuilder page = new StringBuilder("<html><body>\n<h2 class=\"me\">" + entry[0] + "</h2>\n");
        // The audio link is escaped as the site's embedded data holds it.
        page.Append("<a href=\\\"http://" + url.Host + "/audio/" + entry[0] + ".mp3\\\">Listen</a>\n");
        page.Append("<button>Show Spelled</button> [<span class=\"pron\">" + entry[1] + "</span>]\n");
        page.Append("<button>Show IPA</button>\n<div class=\"body\">\n");
        string[] meanings = entry[2].Split(';');
        for (int i = 0; i < meanings.Length; i++)
          page.Append("<div class=\"dnindex\">" + (i + 1) + ".</div><div class=\"dndata\"><span class=\"def\">" + meanings[i] + "</span></div>\n");
        page.Append("<div class=\"Lsentnce\"></div>\n</div>\nDictionary.com Unabridged\n");
        page.Append("<div class=\"syn-title\">Synonyms</div><span>");
        foreach (string synonym in entry[3].Split(','))
          page.Append("<div><a class=\"syn\" href=\"/browse/" + synonym + "\">" + synonym + "</a></div>");
        return page.Append("</span>\n</body></html>\n").ToString();
      }
      return "<html><body>\n<p>No results found for " + WebUtility.HtmlEncode(word) + "</p>\n</body></html>\n";
    }
  }
}
