// Stand-in for the reporting engine: its report model, the conversion engine's ReportReader and
// the engine's ReportFile. It reads old reports in a plain format of its own:
//   bytes 0-7  "T2REPORT"
//   byte 8     the type code: '0' Report, '1' Layout, '2' Letter, '3' Label, '4' Template,
//              '5' Form (48 to 53); any other byte passes through as that ReportType number
//   then one "Key=value" line each, in any order; a field that is absent reads as "":
//     DataObject=<data object>     Filter=<filter expression>     Sorts=<sort expression>
//     Criterion=<name>|<default value>   a plain default value
//     Between=<name>                     a default value whose Type is Range
//     Page                               starts a page
//     Section=<filter expression>        starts a section of the page
//     Variable=<name>|<VariableFunction>|<expression>   elements of the section
//     Expression=<name>|<expression>
//     Textbox=<name>|<conditional formatting>
// A file that does not start with "T2REPORT" is not in the format and reads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Sage.Reporting.Model;

namespace Sage.Reporting.Model
{
    public enum ReportType { Report = '0', Layout = '1', Letter = '2', Label = '3', Template = '4', Form = '5' }

    [Flags]
    public enum ReportFlags { EmbedData = 1, ReportDesignerConversion = 2 }

    public enum VariableFunction { None, Sum }

    public enum BetweenCriterionType { Default, Range }

    public interface IReport
    {
        ReportType ReportType { get; set; }
        ReportFlags Flags { get; set; }
        string DataSource { get; set; }
        string DataObject { get; set; }
        string FilterExpression { get; set; }
        string Sorts { get; set; }
        List<ICriterion> Criteria { get; }
        List<IPage> Pages { get; }
    }

    public class Report : IReport
    {
        public ReportType ReportType { get; set; }
        public ReportFlags Flags { get; set; }
        public string DataSource { get; set; } = "";
        public string DataObject { get; set; } = "";
        public string FilterExpression { get; set; } = "";
        public string Sorts { get; set; } = "";
        public List<ICriterion> Criteria { get; } = new List<ICriterion>();
        public List<IPage> Pages { get; } = new List<IPage>();
    }

    public interface ICriterion
    {
        string Name { get; }
        object DefaultValue { get; }
    }

    public class Criterion : ICriterion
    {
        public string Name { get; set; }
        public object DefaultValue { get; set; }
    }

    public class BetweenCriterionValue
    {
        public BetweenCriterionType Type { get; set; }

        public override string ToString()
        {
            return Type.ToString();
        }
    }

    public interface IPage
    {
        List<ISection> Sections { get; }
    }

    public class Page : IPage
    {
        public List<ISection> Sections { get; } = new List<ISection>();
        public List<ISection> Children { get { return Sections; } }
    }

    public interface ISection
    {
        string FilterExpression { get; set; }
        IReportElements Elements { get; }
        IReportElements Children { get; }
    }

    public class Section : ISection
    {
        public string FilterExpression { get; set; }
        public IReportElements Elements { get; } = new ReportElements();
        public IReportElements Children { get { return Elements; } }
    }

    public interface IReportElements : IList<IReportElement>
    {
    }

    public class ReportElements : List<IReportElement>, IReportElements
    {
    }

    /// <summary>Each element's ToString is its line in the format.</summary>
    public interface IReportElement
    {
        string Name { get; }
    }

    public interface IExpression : IReportElement
    {
        string Expression { get; set; }
    }

    public class ExpressionElement : IExpression
    {
        public string Name { get; set; }
        public string Expression { get; set; }

        public override string ToString()
        {
            return "Expression=" + Name + "|" + Expression;
        }
    }

    public class Variable : IExpression
    {
        public string Name { get; set; }
        public string Expression { get; set; }
        public VariableFunction Function { get; set; }

        public override string ToString()
        {
            return "Variable=" + Name + "|" + Function + "|" + Expression;
        }
    }

    public class Textbox : IReportElement
    {
        public string Name { get; set; }
        public string ConditionalFormatting { get; set; }

        public override string ToString()
        {
            return "Textbox=" + Name + "|" + ConditionalFormatting;
        }
    }
}

namespace Sage.Reporting.Conversion
{
    using Sage.Expressions;

    /// <summary>A converter plug-in that the conversion engine calls while it converts a report.</summary>
    public interface IReportConverter
    {
        string DataSourceName { get; }
        void FinalizeConversion(IReport report);
        string ConvertExpression(string expression, IExpressionEnvironment env);
    }

    public static class ReportReader
    {
        private static List<IReportConverter> _converters;

        /// <summary>The stand-in has no database to log in to, so the credentials change nothing.</summary>
        public static IReport Convert(string path, string username, string password)
        {
            return Convert(path);
        }

        public static IReport Convert(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length < 9 || Encoding.ASCII.GetString(data, 0, 8) != "T2REPORT")
            {
                return null;
            }

            Report report = new Report { ReportType = (ReportType)data[8] };
            Page page = null;
            Section section = null;
            Func<string, Section> newSection = filter =>
            {
                if (page == null)
                {
                    report.Pages.Add(page = new Page());
                }
                page.Sections.Add(section = new Section { FilterExpression = filter });
                return section;
            };
            Func<IReportElements> elements = () => (section ?? newSection("")).Elements;
            foreach (string line in Encoding.UTF8.GetString(data, 9, data.Length - 9).Split('\n'))
            {
                string[] pair = line.TrimEnd('\r').Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1] : "";
                string[] parts = value.Split(new[] { '|' }, pair[0] == "Variable" ? 3 : 2);
                Func<int, string> part = i => i < parts.Length ? parts[i] : "";
                switch (pair[0])
                {
                    case "DataObject": report.DataObject = value; break;
                    case "Filter": report.FilterExpression = value; break;
                    case "Sorts": report.Sorts = value; break;
                    case "Criterion": report.Criteria.Add(new Criterion { Name = part(0), DefaultValue = part(1) }); break;
                    case "Between": report.Criteria.Add(new Criterion { Name = part(0), DefaultValue = new BetweenCriterionValue { Type = BetweenCriterionType.Range } }); break;
                    case "Page": report.Pages.Add(page = new Page()); section = null; break;
                    case "Section": newSection(value); break;
                    case "Variable": elements().Add(new Variable { Name = part(0), Function = (VariableFunction)Enum.Parse(typeof(VariableFunction), part(1)), Expression = part(2) }); break;
                    case "Expression": elements().Add(new ExpressionElement { Name = part(0), Expression = part(1) }); break;
                    case "Textbox": elements().Add(new Textbox { Name = part(0), ConditionalFormatting = part(1) }); break;
                }
            }

            // The host's part: every converter plug-in in the program's folder takes part.
            foreach (IReportConverter converter in Converters())
            {
                report.FilterExpression = converter.ConvertExpression(report.FilterExpression, null);
                report.Sorts = converter.ConvertExpression(report.Sorts, null);
                foreach (IPage reportPage in report.Pages)
                {
                    foreach (ISection reportSection in reportPage.Sections)
                    {
                        reportSection.FilterExpression = converter.ConvertExpression(reportSection.FilterExpression, null);
                        foreach (IReportElement element in reportSection.Elements)
                        {
                            IExpression expression = element as IExpression;
                            if (expression != null)
                            {
                                expression.Expression = converter.ConvertExpression(expression.Expression, null);
                            }
                        }
                    }
                }
                converter.FinalizeConversion(report);
                report.DataSource = converter.DataSourceName;
            }
            return report;
        }

        /// <summary>
        /// Each public class that implements IReportConverter in the program's folder, where the build puts
        /// this engine beside the plug-ins, found once.
        /// </summary>
        private static List<IReportConverter> Converters()
        {
            if (_converters == null)
            {
                List<IReportConverter> converters = new List<IReportConverter>();
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(ReportReader).Assembly.Location), "*.dll"))
                {
                    Type[] types;
                    try
                    {
                        types = Assembly.LoadFrom(file).GetExportedTypes();
                    }
                    catch (Exception)
                    {
                        continue; // not an assembly that this process can load
                    }
                    foreach (Type type in types)
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(IReportConverter).IsAssignableFrom(type))
                        {
                            converters.Add((IReportConverter)Activator.CreateInstance(type));
                        }
                    }
                }
                _converters = converters;
            }
            return _converters;
        }
    }
}

namespace Sage.Reporting.Engine.Model
{
    public static class ReportFile
    {
        /// <summary>Writes the report as "Key=value" lines in the reader's format, headed by its type and flags.</summary>
        public static void SaveToFile(IReport report, string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.WriteLine("Type=" + report.ReportType);
                writer.WriteLine("Flags=" + report.Flags);
                writer.WriteLine("DataSource=" + report.DataSource);
                writer.WriteLine("DataObject=" + report.DataObject);
                writer.WriteLine("Filter=" + report.FilterExpression);
                writer.WriteLine("Sorts=" + report.Sorts);
                foreach (ICriterion criterion in report.Criteria)
                {
                    writer.WriteLine("{0}={1}|{2}", criterion.DefaultValue is BetweenCriterionValue ? "Between" : "Criterion", criterion.Name, criterion.DefaultValue);
                }
                foreach (IPage page in report.Pages)
                {
                    writer.WriteLine("Page");
                    foreach (ISection section in page.Sections)
                    {
                        writer.WriteLine("Section=" + section.FilterExpression);
                        foreach (IReportElement element in section.Elements)
                        {
                            writer.WriteLine(element);
                        }
                    }
                }
            }
        }
    }
}
