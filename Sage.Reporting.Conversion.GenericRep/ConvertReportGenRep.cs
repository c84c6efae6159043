using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Sage.Reporting.Engine.Model;
using Sage.Reporting.Model;

namespace Sage.Reporting.Conversion.GenericRep
{
    using Sage.Expressions;

    /// <summary>
    /// An implementation of IReportConverter to assist with converting Report Writer T2
    /// reports into the new Report Writer T3 format with the data access provider for
    /// GenericRep.
    /// </summary>
    public class ConvertReportGenRep : IReportConverter
    {
        /// <summary>
        /// Gets a string representing the "form" or data source name to be used by
        /// all converted reports.
        /// </summary>
        public string DataSourceName
        {
            get
            {
                // The same name is used for every converted report.
                return "Manufacturingv13";
            }
        }

        /// <summary>
        /// Finalizes the report conversion.
        /// </summary>
        /// <param name="report">An IReport representing the already converted report.</param>
        public void FinalizeConversion(IReport report)
        {
            object defaultValue;
            PropertyInfo typeProperty;

            foreach(IPage page in report.Pages)
            {
                foreach(ISection section in page.Sections)
                {
                    foreach(IReportElement element in section.Elements)
                    {
                        if(element is IExpression)
                        {
                            // confirm column references
                            IExpression expressionElement = (IExpression)element;

                            // Each expression is checked against the elements of every section on
                            // the page, so an alias defined in another section is expanded too.
                            foreach(ISection confirmSection in page.Sections)
                            {
                                expressionElement.Expression = ExpandExpressionReferences(expressionElement.Expression, confirmSection.Elements);
                            }
                        }
                    }

                    section.FilterExpression = ExpandExpressionReferences(section.FilterExpression, section.Elements);
                    // The report filter and sorts are expanded once per section, each time against
                    // that section's elements only.
                    report.FilterExpression = ExpandExpressionReferences(report.FilterExpression, section.Elements);
                    report.Sorts = ExpandExpressionReferences(report.Sorts, section.Elements);
                }
            }

            foreach(ICriterion criterion in report.Criteria)
            {
                defaultValue = criterion.DefaultValue;

                // confirm type is between
                typeProperty = defaultValue.GetType().GetProperty("Type");

                if(typeProperty != null)
                {
                    // Reflection is used because the default value's type varies. Only objects
                    // that expose a Type property are reset, and the others are left untouched.
                    typeProperty.SetValue(defaultValue, BetweenCriterionType.Default, null);
                }
            }
        }

        /// <summary>
        /// In T2 {} was used to refer to variables as well as literal string values, now the double quote ("")
        /// is used for literal strings and field names are not wrapped in any symbols.
        /// It is assumed at this point that ? to represents the old value of variables and that lists do not
        /// exist in the old expressions. If we find differently this assumption will have to change.
        /// </summary>
        /// <param name="expression">A string representing a T2 expression.</param>
        /// <param name="env">An implementation of IExpressionEnvironment.</param>
        /// <returns>A string representing the converted expression.</returns>
        public string ConvertExpression(string expression, IExpressionEnvironment env)
        {
            // Expressions pass through unchanged, and aliases are only resolved later in
            // FinalizeConversion.
            return expression;
        }

        /// <summary>
        /// Replaces expressions in reports with the actual expressions rather than their aliases.
        /// </summary>
        /// <param name="expression">The expression to check.</param>
        /// <param name="elements">The list of report elements to check aliases with.</param>
        /// <returns>The expression with its aliases expanded.</returns>
        private string ExpandExpressionReferences(string expression, IReportElements elements)
        {
            // Null or empty input is returned as it is, without building any regex.
            if(String.IsNullOrEmpty(expression))
            {
                return expression;
            }

            foreach(IReportElement element in elements)
            {
                if(element is IExpression && !String.IsNullOrEmpty(element.Name))
                {
                    Variable variable = element as Variable;
                    // A Variable that carries a function (an aggregate such as Sum) is skipped and
                    // keeps its alias, since its inner expression would lose the aggregation. All
                    // other named expression elements, including Variables with no function, are
                    // expanded.
                    if(variable == null || variable.Function == VariableFunction.None)
                    {
                        // alias = (expression), must escape name incase of regex (@#"^+?\()
                        string alias = Regex.Escape(element.Name);
                        // The parentheses keep operator precedence. If Total is a+b, then Total*2
                        // becomes (a+b)*2 rather than a+b*2.
                        string replaceExpression = String.Format("({0})", ((IExpression)element).Expression);

                        // replace any aliases that do not have a preceding " pattern, i.e. it is not part of a literal string
                        // we also cannot use greater than \b to ensure the column name dose not mistakingly replace a partial name
                        // i.e. Actual Qty - we need to match so that s does not match a subsequent Actual Qty becomes ((x)ual Qty) not ((Actual Qty)ual Qty)
                        // WB-1659: Allow " to be used as boundaries for column names - field names cannot contain " so we are safe to allow for this pattern.
                        Regex regex = new Regex(String.Format("(\"?)\\b{0}\\b\\1", alias), RegexOptions.IgnoreCase);
                        // Elements are applied in order, so an expansion that contains a later
                        // element's name is expanded again by that element.
                        expression = regex.Replace(expression, replaceExpression);
                    }
                }
            }

            return expression;
        }
    }
}
