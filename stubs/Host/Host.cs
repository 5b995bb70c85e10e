// Stand-in for the desktop authoring program (the host) that loads the connector: it makes one
// CQConnectorInterface and calls its public methods as lines of the form `Method arg1 arg2 ...`
// ask, from its arguments (one line each) or from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

public static class Host
{
    public static void Main(string[] args)
    {
        var connector = new CQConnectorInterface();
        IEnumerable<string> lines = args.Length > 0 ? args : ReadLines(Console.In);
        foreach (string line in lines)
        {
            List<string> words = Split(line);
            if (words.Count == 0) continue;
            Console.WriteLine("> " + line);
            try
            {
                object result = Call(connector, words[0], words.Skip(1).ToArray());
                Console.WriteLine(Show(result));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            string message = connector.GetErrorMessage();
            if (!string.IsNullOrEmpty(message)) Console.WriteLine("message: " + message);
        }
    }

    static IEnumerable<string> ReadLines(TextReader reader)
    {
        string line;
        while ((line = reader.ReadLine()) != null) yield return line;
    }

    static object Call(CQConnectorInterface connector, string name, string[] args)
    {
        MethodInfo method = typeof(CQConnectorInterface).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
            ?? throw new MissingMethodException($"no public method {name} with {args.Length} arguments");
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        return method.Invoke(method.IsStatic ? null : connector, values);
    }

    static object Convert(string text, Type type)
    {
        if (text == "null") return null;
        return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    static string Show(object result)
    {
        if (result == null) return "null";
        if (result is bool b) return b ? "true" : "false";
        if (result is System.Collections.IEnumerable list && !(result is string))
            return "[" + string.Join(", ", list.Cast<object>()) + "]";
        return result.ToString();
    }

    /// <summary>Splits a line at spaces; double quotes keep an argument with spaces together.</summary>
    static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; }
            else if (c == ' ' && !quoted)
            {
                if (any) words.Add(word.ToString());
                word.Clear();
                any = false;
            }
            else { word.Append(c); any = true; }
        }
        if (any) words.Add(word.ToString());
        return words;
    }
}
