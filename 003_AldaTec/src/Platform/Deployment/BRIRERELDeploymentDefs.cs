using System;
using System.Collections.Generic;
using AldaTec.Platform.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// FatalError is -1, so Error, Warning and Information take 0, 1 and 2.
    /// </summary>
    public enum BRIRERELDeploymentErrorType { FatalError = -1, Error, Warning, Information }

    public delegate void BRIRERELImportEventHandler(object sender, BRIRERELImportEventArgs args);

    /// <summary>
    /// Defines the set of known SharePoint object types
    /// </summary>
    public enum BRIRERELDeploymentObjectType
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Type on WSS site object
        /// </summary>
        Site = 1, 

        /// <summary>
        /// Type on WSS Web object
        ///</summary>
        Web,

        /// <summary>
        /// Type on WSS folder object
        ///</summary>
        Folder,

        /// <summary>
        /// Type on WSS list object
        ///</summary>
        List,

        /// <summary>
        /// Type on WSS list item object
        ///</summary>
        ListItem,

        /// <summary>
        /// Type on WSS file object
        ///</summary>
        File,

        /// <summary>
        /// Type of an invalid WSS Object
        /// </summary>
        Invalid = 99
    }

    /// <summary>
    /// Values are single bits meant to be combined, for example FileTimes | ItemTimes = 5. None is
    /// 0. All is -1, which has every bit set, so it includes any flag. Users, CreatedModified,
    /// Groups and Metadata are the groups the callers set.
    /// </summary>
    [Flags]
    public enum BRIRERELIncludeUserInfo
    {
        All = -1,
        None = 0,
        FileTimes = 0x01,
        FileUsers = 0x02,
        ItemTimes = 0x04,
        ItemUsers = 0x08,
        Groups = 0x10,
        Metadata = 0x20,
        Users = FileUsers | ItemUsers,
        CreatedModified = FileTimes | ItemTimes,
    }
}
