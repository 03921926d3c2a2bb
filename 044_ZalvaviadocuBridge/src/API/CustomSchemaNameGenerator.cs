/*
 * Shortens the schema names NJsonSchema generates by dropping a trailing "Dto", matched in any
 * letter case; all other names pass through unchanged.
 */
using System;
using NJsonSchema.Generation;

namespace Zalvavia.docuBridge.API;

public class CustomSchemaNameGenerator : DefaultSchemaNameGenerator
{
	public override string Generate(Type type)
	{
		var schemaName = base.Generate(type);
		if (!schemaName.EndsWith("Dto", StringComparison.OrdinalIgnoreCase))
		{
			return schemaName;
		}

		// For example "NoteDto" becomes "Note".
		return schemaName.Substring(0, schemaName.Length - "Dto".Length);
	}
}
