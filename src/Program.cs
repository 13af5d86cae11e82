/*
 * Runs a script of commands against one batch file. Main checks for a single argument and hands
 * standard input, output and error to Run, which reads one command per line. Each line is split
 * into tokens; the first names a class marked with CommandClassAttribute, whose constructor is
 * chosen by argument count. The other tokens are converted to the parameter types, and the command
 * is built, run with Do and echoed with its action and result. A failing line is reported on the
 * error writer and sets the exit code to 1 while later lines still run. After every line the batch
 * data set is written back to the batch file, as long as its batch is still loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Agilent.MassSpectrometry.CommandModel;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// The start: "QuantAppCmd BATCHFILE" reads commands from standard input, one a line
    /// ("CommandClassName arg arg ..."), runs each on the batch and writes the batch back after each
    /// line unless it was closed, so that commands reading the batch file see what the data set holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: QuantAppCmd BATCHFILE < COMMANDS");
                // Exit code 2 marks a usage error, as distinct from 1 for a failed command and 0
                // when every command succeeded.
                return 2;
            }
            return Run(args[0], Console.In, Console.Out, Console.Error);
        }

        public static int Run(string batchFilePath, TextReader input, TextWriter output, TextWriter error)
        {
            AppCommandContext context = new AppCommandContext();
            BatchFile batchFile = context.OpenBatchFile(batchFilePath);
            int exitCode = 0;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped and do not trigger a write of
                // the batch file.
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;
                try
                {
                    RunCommand(context, line, output);
                }
                catch (Exception e)
                {
                    // Once set, the exit code stays 1 for the rest of the script.
                    exitCode = 1;
                    StringBuilder message = new StringBuilder("error: " + e.Message);
                    // Inner messages are appended in nesting order, e.g. "error: outer: middle:
                    // inner".
                    for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                        message.Append(": " + inner.Message);
                    error.WriteLine(message);
                }
                // A closed batch has no rows left in the data set, and its file stays as it was.
                if (context.BatchDataSet.Batch.Current.Any(r => r.BatchID == batchFile.BatchId))
                    context.BatchDataSet.WriteXml(batchFile.BatchFilePath);
            }
            return exitCode;
        }

        private static void RunCommand(AppCommandContext context, string line, TextWriter output)
        {
            List<string> tokens = new List<string>();
            List<bool> quoted = new List<bool>();
            Tokenize(line, tokens, quoted);
            // There is always at least one token here, since Run passes only non-empty trimmed
            // lines.
            string name = tokens[0];
            Type type = typeof(Program).Assembly.GetTypes().FirstOrDefault(t =>
                t.GetCustomAttribute<CommandClassAttribute>() != null && t.GetCustomAttribute<CommandClassAttribute>().Name == name);
            if (type == null)
                throw new ApplicationCommandException("unknown command '" + name + "'");
            // The [CommandEntry] constructor, else the only public constructor whose parameter count fits.
            ConstructorInfo[] constructors = type.GetConstructors().Where(c => c.IsDefined(typeof(CommandEntryAttribute))).ToArray();
            if (constructors.Length == 0)
                constructors = type.GetConstructors();
            // The context fills the slot of the command name, so a constructor needs as many
            // parameters as there are tokens: "Foo a 3" has three tokens and fits Foo(context,
            // string, int). No fitting constructor, or several, is an error that lists the
            // expected argument counts.
            ConstructorInfo[] fitting = constructors.Where(c => c.GetParameters().Length == tokens.Count).ToArray();
            if (fitting.Length != 1)
                throw new ApplicationCommandException(string.Format(CultureInfo.InvariantCulture, "{0}: {1} arguments given, {2} expected",
                    name, tokens.Count - 1, string.Join(" or ", constructors.Select(c => c.GetParameters().Length - 1).Distinct())));
            ConstructorInfo constructor = fitting[0];
            ParameterInfo[] parameters = constructor.GetParameters();
            object[] values = new object[parameters.Length];
            // The chosen constructor's first parameter receives the context; the remaining tokens
            // are converted to the types of the remaining parameters.
            values[0] = context;
            for (int i = 1; i < parameters.Length; i++)
                values[i] = Convert(tokens[i], quoted[i], parameters[i].ParameterType);
            AppCommandBase command;
            try
            {
                command = (AppCommandBase)constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping hands the constructor's own exception to Run, whose error line then
                // shows that message instead of the reflection wrapper's.
                throw e.InnerException;
            }
            // The command is disposed after Do and the echo, and also when Do throws.
            using (command)
            {
                object result = command.Do();
                // The echo is the command name followed by its parameters, formatted so that
                // quoted strings and comma lists read back the way Tokenize and Convert expect.
                output.WriteLine(string.Join(" ", new[] { name }.Concat(command.GetParameters().Select(Format))));
                output.WriteLine("    " + command.GetActionString());
                if (result != null)
                    output.WriteLine(Format(result));
            }
        }

        /// <summary>
        /// Splits a line at white space; double quotes hold a string with spaces.
        /// </summary>
        private static void Tokenize(string line, List<string> tokens, List<bool> quoted)
        {
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }
                StringBuilder token = new StringBuilder();
                bool inQuotes = false, wasQuoted = false;
                // Quotes toggle whether white space ends the token and are themselves dropped. So
                // a"b c"d gives the single token ab cd, and "" gives an empty token marked as
                // quoted. An unclosed quote runs to the end of the line.
                for (; i < line.Length && (inQuotes || !char.IsWhiteSpace(line[i])); i++)
                {
                    if (line[i] == '"')
                    {
                        inQuotes = !inQuotes;
                        wasQuoted = true;
                    }
                    else
                        token.Append(line[i]);
                }
                tokens.Add(token.ToString());
                quoted.Add(wasQuoted);
            }
        }

        private static object Convert(string token, bool quoted, Type type)
        {
            // Only an unquoted null maps to null, and only for reference types; a quoted "null"
            // stays the four-letter string.
            if (!quoted && token == "null" && !type.IsValueType)
                return null;
            if (type == typeof(string))
                return token;
            try
            {
                if (type.IsArray)
                {
                    // Arrays are comma separated, and an empty token gives an empty array. Items
                    // are converted as quoted, so no item becomes null.
                    string[] items = token.Length == 0 ? new string[0] : token.Split(',');
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                        array.SetValue(Convert(items[i], true, type.GetElementType()), i);
                    return array;
                }
                // The invariant culture reads "1.5" as one and a half whatever the machine's
                // culture.
                return System.Convert.ChangeType(token, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                // Parse failures become command errors that name the token and the target type,
                // such as 'x' is not a Int32.
                throw new ApplicationCommandException("'" + token + "' is not a " + type.Name);
            }
        }

        private static string Format(object value)
        {
            if (value == null)
                return "null";
            // Booleans are written in lowercase, unlike bool.ToString.
            if (value is bool)
                return (bool)value ? "true" : "false";
            string text = value as string;
            if (text == null && value is IEnumerable)
                text = string.Join(",", ((IEnumerable)value).Cast<object>().Select(v => v as string ?? Format(v)));
            if (text != null)
                return text.Length == 0 || text.Any(char.IsWhiteSpace) ? "\"" + text + "\"" : text;
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
