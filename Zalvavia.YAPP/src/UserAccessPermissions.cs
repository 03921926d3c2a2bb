using System;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// What a user who opened the document with the user password may do. The values are the
    /// bits of the /P entry of the standard security handler.
    /// </summary>
    [Flags]
    public enum UserAccessPermissions
    {
        /// <summary>The permissions could not be read.</summary>
        UNKNOWN = 0,
        /// <summary>Bit 3: print.</summary>
        Print = 1 << 2,
        /// <summary>Bit 4: change the contents other than by the operations below.</summary>
        ModifyContents = 1 << 3,
        /// <summary>Bit 5: copy or extract text and graphics.</summary>
        ExtractTextAndGraphics = 1 << 4,
        /// <summary>Bit 6: add or change annotations, fill in form fields.</summary>
        ModifyAnnotations = 1 << 5,
        /// <summary>Bit 9: fill in form fields, also when bit 6 is clear.</summary>
        FillIn = 1 << 8,
        /// <summary>Bit 10: extract text and graphics for accessibility.</summary>
        Extract = 1 << 9,
        /// <summary>Bit 11: insert, rotate or delete pages, create bookmarks and thumbnails.</summary>
        DocumentAssembly = 1 << 10,
        /// <summary>Bit 12: print in full quality.</summary>
        PrintHighRes = 1 << 11
    }

    internal static class UserAccessPermissionsHelper
    {
        internal const UserAccessPermissions All = UserAccessPermissions.Print | UserAccessPermissions.ModifyContents
            | UserAccessPermissions.ExtractTextAndGraphics | UserAccessPermissions.ModifyAnnotations | UserAccessPermissions.FillIn
            | UserAccessPermissions.Extract | UserAccessPermissions.DocumentAssembly | UserAccessPermissions.PrintHighRes;

        /// <summary>
        /// Permissions from a /P value. Revision 2 handlers have no bits 9 to 12; there form
        /// filling follows bit 6, accessibility extraction bit 5, assembly bit 4 and full quality
        /// printing bit 3.
        /// </summary>
        internal static UserAccessPermissions FromP(int p, int revision)
        {
            var perms = (UserAccessPermissions)p & All;
            if (revision < 3)
            {
                perms &= UserAccessPermissions.Print | UserAccessPermissions.ModifyContents | UserAccessPermissions.ExtractTextAndGraphics | UserAccessPermissions.ModifyAnnotations;
                if ((perms & UserAccessPermissions.ModifyAnnotations) != 0) perms |= UserAccessPermissions.FillIn;
                if ((perms & UserAccessPermissions.ExtractTextAndGraphics) != 0) perms |= UserAccessPermissions.Extract;
                if ((perms & UserAccessPermissions.ModifyContents) != 0) perms |= UserAccessPermissions.DocumentAssembly;
                if ((perms & UserAccessPermissions.Print) != 0) perms |= UserAccessPermissions.PrintHighRes;
            }
            // Bit 12 only refines bit 3: without permission to print there is no full quality printing.
            if ((perms & UserAccessPermissions.Print) == 0) perms &= ~UserAccessPermissions.PrintHighRes;
            return perms;
        }
    }
}
