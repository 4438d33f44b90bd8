using Acornima;
using Acornima.Ast;
using ExponentialIdle.Js;
using Jint;
using Jint.Native;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExponentialIdle
{
    /// <summary>
    /// Reads a theory's header from the values its script declares at top level: id, name,
    /// description, authors, version, releaseOrder and permissions. The values must be written
    /// out in the script (strings, numbers, joined strings, Permissions.NAME); the script itself
    /// does not run. When the script declares getName or getDescription, its top-level
    /// declarations are run in an engine of their own, which holds no game objects, and those
    /// are asked for the active language.
    /// </summary>
    public static class CustomTheoryDescriptorJsParser
    {
        /// <summary>
        /// Throws when the script does not parse or is not a theory: an id and a name are required.
        /// </summary>
        public static CustomTheoryDescriptor Parse(string script)
        {
            string sanitizedScript = ScriptSanitizer.Sanitize(script);
            var program = new Parser().ParseScript(sanitizedScript);

            var declarations = new Dictionary<string, Node>();
            foreach (var statement in program.Body)
            {
                if (statement is VariableDeclaration variables)
                {
                    foreach (var declarator in variables.Declarations)
                    {
                        if (declarator.Id is Identifier identifier)
                        {
                            declarations[identifier.Name] = declarator.Init;
                        }
                    }
                }
                else if (statement is FunctionDeclaration function && function.Id != null)
                {
                    declarations[function.Id.Name] = function;
                }
            }

            var descriptor = new CustomTheoryDescriptor
            {
                Script = script,
                Id = ReadValue(declarations, "id") as string,
                Name = ReadValue(declarations, "name") as string,
                Description = ReadValue(declarations, "description") as string,
                Authors = ReadValue(declarations, "authors") as string,
                Version = ReadInt(declarations, "version"),
                ReleaseOrder = ReadInt(declarations, "releaseOrder"),
                Permissions = ReadValue(declarations, "permissions") as string ?? "",
            };

            if (declarations.ContainsKey("getName") || declarations.ContainsKey("getDescription"))
            {
                var engine = new Engine();
                engine.SetValue("Permissions", Jint.Runtime.Interop.TypeReference.CreateTypeReference(engine, typeof(PermissionsProxy)));

                // Declarations that need the game's objects fail here and are skipped.
                foreach (var statement in program.Body)
                {
                    if (statement is VariableDeclaration || statement is FunctionDeclaration)
                    {
                        try
                        {
                            engine.Execute(sanitizedScript.Substring(statement.Start, statement.End - statement.Start));
                        }
                        catch (Exception)
                        { }
                    }
                }

                string languageCode = Localization.ActiveLanguage.Code;
                descriptor.Name = Translate(engine, "getName", languageCode) ?? descriptor.Name;
                descriptor.Description = Translate(engine, "getDescription", languageCode) ?? descriptor.Description;
            }

            if (string.IsNullOrEmpty(descriptor.Id))
            {
                throw new Exception("The theory must provide 'id'.");
            }

            if (string.IsNullOrEmpty(descriptor.Name))
            {
                throw new Exception("The theory must either provide 'name' or 'getName'");
            }

            return descriptor;
        }

        /// <summary>
        /// Gives null for a missing name and for a value that is not written out.
        /// </summary>
        private static object ReadValue(Dictionary<string, Node> declarations, string name)
        {
            return declarations.TryGetValue(name, out Node node) ? Fold(node) : null;
        }

        private static int ReadInt(Dictionary<string, Node> declarations, string name)
        {
            switch (ReadValue(declarations, name))
            {
                case double number:
                    return (int)number;
                case string text when int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number):
                    return number;
                default:
                    return 1;
            }
        }

        private static object Fold(Node node)
        {
            switch (node)
            {
                case StringLiteral text:
                    return text.Value;
                case NumericLiteral number:
                    return number.Value;
                case TemplateLiteral template when template.Expressions.Count == 0:
                    return template.Quasis[0].Value.Cooked;
                case BinaryExpression sum when sum.Operator == Operator.Addition:
                    var lhs = Fold(sum.Left);
                    var rhs = Fold(sum.Right);
                    if (lhs is double l && rhs is double r)
                        return l + r;
                    if (lhs == null || rhs == null)
                        return null;
                    return Convert.ToString(lhs, CultureInfo.InvariantCulture) + Convert.ToString(rhs, CultureInfo.InvariantCulture);
                case MemberExpression member when !member.Computed
                    && member.Object is Identifier obj && obj.Name == "Permissions"
                    && member.Property is Identifier property && PermissionsProxy.AllPermissionNames.Contains(property.Name):
                    return typeof(PermissionsProxy).GetField(property.Name).GetValue(null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives null when the function is missing, fails or returns nothing.
        /// </summary>
        private static string Translate(Engine engine, string functionName, string languageCode)
        {
            try
            {
                var function = engine.Evaluate($"typeof {functionName} === 'function' ? {functionName} : undefined");
                if (function.IsUndefined())
                {
                    return null;
                }

                var result = engine.Call(function, languageCode);
                return result.IsNull() || result.IsUndefined() || result.ToString() == "" ? null : result.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
