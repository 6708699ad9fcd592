// Stand-in for SharePoint Server 2013: the ids of SharePoint's own fields.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPBuiltInFieldId
    {
        public static readonly Guid ID = new Guid("1d22ea11-1e32-424e-89ab-9fedbadb6ce1");
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
        public static readonly Guid Modified = new Guid("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f");
        public static readonly Guid Created = new Guid("8c06beca-0777-48f7-91c7-6da68bc07b69");
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
        public static readonly Guid Editor = new Guid("d31655d1-1d5b-4511-95a1-7a09e9b75bf2");
        public static readonly Guid ContentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
        public static readonly Guid ContentTypeId = new Guid("03e45e84-1992-4d42-9116-26f756012634");
        public static readonly Guid FileLeafRef = new Guid("8553196d-ec8d-4564-9861-3dbe931050c8");
        public static readonly Guid FileRef = new Guid("94f89715-e097-4e8b-ba79-ea02aa8b7adb");
        public static readonly Guid FileDirRef = new Guid("56605df6-8fa1-47e4-a04c-5b384d59609f");
        public static readonly Guid UniqueId = new Guid("4b7403de-8d94-43e8-9f0f-137a3e298126");
        public static readonly Guid _UIVersionString = new Guid("dce8262a-3ae9-45aa-aab4-83bd75fb738a");
        public static readonly Guid _ModerationStatus = new Guid("fdc3b2ed-5bf2-4835-a4bc-b885f3396a61");
        public static readonly Guid LinkFilename = new Guid("5cc6dc79-3710-4374-b433-61cb4a686c12");
        public static readonly Guid CheckoutUser = new Guid("3881510a-4e4a-4ee8-b102-8ee8e2d0dd4b");
    }
}
