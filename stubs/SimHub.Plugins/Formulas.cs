// Stand-in for SimHub's formula values and engine. The formula is evaluated by NCalc; SimHub's own
// property table (its [DataCorePlugin...] names) is not stood in, so a formula sees only literals and
// NCalc's built-in functions.
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class ExpressionValue
    {
        public string Expression { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool ExpressionIsNullOrWhiteSpace => string.IsNullOrWhiteSpace(Expression);
    }
}

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public class NCalcEngineBase
    {
        /// <summary>Evaluates the formula; an error names the caller's context.</summary>
        public object ParseValue(ExpressionValue value, Func<string> context)
        {
            try
            {
                return new Expression(value.Expression).Evaluate();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(context() + ": " + ex.Message, ex);
            }
        }
    }
}
