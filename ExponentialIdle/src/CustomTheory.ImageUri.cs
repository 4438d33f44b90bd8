using Acornima.Ast;
using Jint;
using System.Linq;

namespace ExponentialIdle
{
    public partial class CustomTheory
    {
        /// <summary>
        /// ImageSource.fromUri only accepts addresses that stand in the script itself. Each direct
        /// call must pass one string literal, which is allowed from here on; any other direct call
        /// refuses the whole script.
        /// </summary>
        private void AssertImageUri(Prepared<Script> script)
        {
            foreach (var call in script.Program.DescendantNodes().OfType<CallExpression>())
            {
                if (call.Callee is MemberExpression member && !member.Computed
                    && member.Object is Identifier obj && obj.Name == "ImageSource"
                    && member.Property is Identifier property && property.Name == "fromUri")
                {
                    if (call.Arguments.Count != 1 || !(call.Arguments[0] is StringLiteral uri))
                    {
                        Js.ExceptionHelper.Throw($"Make sure you only provide a single string literal to direct call to ImageSource.fromUri. (line {call.Location.Start.Line}, column {call.Location.Start.Column + 1})");
                        return;
                    }

                    Services.ImageSourceProxy.AllowedUris.Add(uri.Value);
                }
            }
        }
    }
}
