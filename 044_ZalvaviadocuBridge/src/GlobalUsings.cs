global using NJsonSchema.Converters;
