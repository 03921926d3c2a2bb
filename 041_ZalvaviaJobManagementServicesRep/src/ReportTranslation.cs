using System;
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
/// <summary>Type for a report translation content</summary>
public class ReportTranslation : IEquatable<ReportTranslation>
{
/// <summary>The Sha256 of original I18N version</summary>
/// <example>cb7b391a-2680-45b0-a8e4-03944530dd44</example>
public string Sha256 { get; set; }
/// <summary>The context the translation is applied to</summary>
public string Context { get; set; }
/// <summary>The revision number of the translation</summary>
public int Revision { get; set; }
/// <summary>The texts to use as template</summary>
public string I18N { get; set; }
/// <summary>The text in English language</summary>
public string En { get; set; }
/// <summary>The text in German language</summary>
public string De { get; set; }
/// <summary>The text in French language</summary>
public string Fr { get; set; }
/// <summary>The text in Japanese language</summary>
public string Ja { get; set; }
/// <summary>The text in Chinese language</summary>
public string Zh { get; set; }
/// <summary>The text in Polish language</summary>
public string Pl { get; set; }
/// <summary>The text in Russian language</summary>
public string Ru { get; set; }
/// <inheritdoc/>
public override string ToString()
{
// Nulls add nothing and no separator is used, so De "ab", En "" and De "a", En "b" both give "ab".
return I18N + De + En + Fr + Ja + Pl + Ru + Zh;
}
#region Equality members
/// <inheritdoc/>
/// <exclude />
public bool Equals(ReportTranslation other)
{
if (other == null)
{
return false;
}
if (ReferenceEquals(this, other))
{
return true;
}
// Sha256 and Revision are left out, so two revisions with the same context and texts are equal.
// Strings compare ordinally and case-sensitively, and two nulls match.
return Context == other.Context && I18N == other.I18N && En == other.En && De == other.De && Fr == other.Fr && Ja == other.Ja && Zh == other.Zh && Pl == other.Pl && Ru == other.Ru;
}
/// <inheritdoc/>
/// <exclude />
public override bool Equals(object obj)
{
if (obj == null)
{
return false;
}
if (ReferenceEquals(this, obj))
{
return true;
}
// Exact type match, so a derived instance never equals a base instance.
if (obj.GetType() != this.GetType())
{
return false;
}
return Equals((ReportTranslation)obj);
}
/// <inheritdoc/>
/// <exclude />
public override int GetHashCode()
{
unchecked
{
// Uses exactly the fields Equals compares, so equal items always hash alike. A null field adds 0,
// and unchecked lets the 397 multiplications wrap instead of throwing.
var hashCode = (Context != null ? Context.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (I18N != null ? I18N.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (En != null ? En.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (De != null ? De.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (Fr != null ? Fr.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (Ja != null ? Ja.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (Zh != null ? Zh.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (Pl != null ? Pl.GetHashCode() : 0);
hashCode = (hashCode * 397) ^ (Ru != null ? Ru.GetHashCode() : 0);
return hashCode;
}
}
#endregion
}
}
