/*
 * Brings a SharePoint web in line with a deployment manifest: site users, site groups and their
 * members, role assignments on webs, lists and items, and lists with their settings and columns.
 * Each import maps the manifest URL with MapUrl, gets a context, builds a Hashtable of what
 * already exists, adds what is missing and, where IsOverwritable allows, changes what differs.
 * Update helpers set only differing properties and call Update once at the end. Failures become
 * warnings through SignalWarning, or a BRIRERELImportException when Settings.HaltOnWarning is set.
 */
namespace AldaTec.Platform.Deployment
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Schema;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Workflow;

    using AldaTec.Common;
    using AldaTec.Diagnostics;
    using AldaTec.Platform.Extensions;
    using AldaTec.Platform.Deployment.Model;

    /// <summary>
    /// The base class for all the import deployment implementations.
    /// </summary>
    public partial class BRIRERELImport : BRIRERELDeployment
    {
        private partial class ObjectModelImporter : DeploymentProcessor
        {
            /// <summary>
            /// Imports the site users.
            /// </summary>
            /// <param name="site">The site.</param>
            /// <param name="users">The users.</param>
            private void ImportSiteUsers(BRIRERELWebElement site, IEnumerable<BRIRERELUserElement> users)
            {
                // The manifest URL is mapped to the target server before lookup, so the same
                // manifest can be applied to a different host.
                BRIRERELUrl siteUrl = MapUrl(site.ServerUrl);
                log.Info("Importing site users to '{0}'", siteUrl);

                BRIRERELContext context = GetContext(siteUrl);

                // The lookup is keyed by lower-cased login, so a manifest login matches a site
                // user whatever its casing; Hashtable.Add throws on a repeated key, so two site
                // logins that differ only by case stop the import here, outside the per-user
                // catch.
                var dic = new Hashtable();
                foreach (SPUser su in context.Web.AllUsers)
                {
                    // AllUsers is read, so a matching user is found and updated rather than added
                    // again.
                    dic.Add(su.LoginName.ToLower(), su);
                }

                foreach (BRIRERELUserElement userSetting in users)
                {
                    try
                    {
                        // The indexer on a Hashtable returns null for a missing key, and the "as"
                        // cast keeps that null, which sends the user down the add branch.
                        var siteUser = dic[userSetting.Login.ToLower()] as SPUser;
                        if (siteUser != null)
                        {
                            // Existing users are changed only when site users are marked
                            // overwritable; otherwise a matching user is left as it is.
                            if (IsOverwritable(BRIRERELDeploymentElements.SiteUsers))
                            {
                                UpdateSiteUser(userSetting, siteUser);
                            }
                        }
                        else
                        {
                            log.Debug("Adding site siteUser '{0}'", userSetting.Login);
                            // Name and email go into Add directly, so a new user only needs a
                            // second pass when the site-admin flag has to be set.
                            context.Web.SiteUsers.Add(userSetting.Login, userSetting.Email, userSetting.Name, "");

                            if (userSetting.SiteAdmin)
                            {
                                // The user is read back from SiteUsers by login because Add
                                // returns nothing usable here.
                                var newUser = context.Web.SiteUsers[userSetting.Login];
                                UpdateSiteUser(userSetting, newUser);
                            }
                        }
                    }
                    catch (SPException ex)
                    {
                        // Only SPException is caught, so one bad user is reported and the loop
                        // goes on with the next; other exception types end the whole import.
                        string error = string.Format(
                            "Error importing siteUser '{0}' to the site '{1}'. {2}", userSetting.Login, context.Site.Url, ex.Message);
                        // With HaltOnWarning set the error is thrown and the rest of the users are
                        // not imported.
                        if (Settings.HaltOnWarning)
                        {
                            throw new BRIRERELImportException(userSetting, error, ex);
                        }

                        log.Warn(error, ex);
                        SignalWarning(userSetting, error);
                    }
                }

                dic.Clear();
            }

            /// <summary>
            /// Updates the site siteUser to ensure it is the same as the manifest.
            /// </summary>
            /// <param name="userSetting">The site siteUser.</param>
            /// <param name="siteUser">The SharePoint siteUser.</param>
            private void UpdateSiteUser(BRIRERELUserElement userSetting, SPUser siteUser)
            {
                // Every property is compared first so Update is called at most once, and only when
                // something differs.
                bool update = false;
                // An empty or null manifest name keeps the current site name; the comparison is
                // ordinal and case-sensitive, so "Ann" and "ann" count as different.
                if (!string.IsNullOrEmpty(userSetting.Name) && !userSetting.Name.Equals(siteUser.Name))
                {
                    siteUser.Name = userSetting.Name;
                    update = true;
                }

                if (!string.IsNullOrEmpty(userSetting.Email) && !userSetting.Email.Equals(siteUser.Email))
                {
                    siteUser.Email = userSetting.Email;
                    update = true;
                }

                // The admin flag is always synced, unlike name and email, so a manifest user
                // without SiteAdmin loses that right on the site.
                if (siteUser.IsSiteAdmin != userSetting.SiteAdmin)
                {
                    siteUser.IsSiteAdmin = userSetting.SiteAdmin;
                    update = true;
                }

                if (update)
                {
                    log.Info("Updating site siteUser: " + userSetting.Login);
                    siteUser.Update();
                }
            }

            /// <summary>
            /// Imports the site groups.
            /// </summary>
            /// <param name="site">The site.</param>
            /// <param name="groups">The groups.</param>
            private void ImportSiteGroups(BRIRERELWebElement site, BRIRERELGroupElementCollection groups)
            {
                // Same lookup pattern as the user import, but keyed by lower-cased group name.
                BRIRERELUrl siteUrl = MapUrl(site.ServerUrl);
                log.Info("Importing site groups to '{0}'", siteUrl);

                BRIRERELContext context = GetContext(siteUrl);

                var dic = new Hashtable();
                foreach (SPGroup group in context.Web.SiteGroups)
                {
                    dic.Add(group.Name.ToLower(), group);
                }

                // Names of groups created in this run are kept so their owners and members can be
                // applied after every missing group exists.
                var allNewGroups = new Collections.StringList();
                foreach (BRIRERELGroupElement ge in groups)
                {
                    var group = dic[ge.Name.ToLower()] as SPGroup;
                    if (group != null)
                    {
                        // Existing groups are updated straight away only when site groups are
                        // overwritable; new groups are always updated in the second loop.
                        if (IsOverwritable(BRIRERELDeploymentElements.SiteGroups))
                        {
                            UpdateSiteGroup(context.Web, ge, group);
                        }
                    }
                    else
                    {
                        log.Info("Adding site siteGroup '{0}'", ge.Name);
                        // The owner is tried from the manifest first, then the system account,
                        // then the site admin, since SiteGroups.Add needs an owner.
                        SPMember owner = GetGroupOwner(context.Web, ge);
                        if (owner == null)
                        {
                            owner = context.Site.TryGetSystemAccount();
                            if (owner == null)
                            {
                                owner = context.Site.GetSiteAdmin();
                            }
                        }

                        // The group is created with a null default user, so it starts empty and
                        // its members come from UpdateSiteGroup.
                        context.Web.SiteGroups.Add(ge.Name, owner, null, ge.Description);
                        allNewGroups.Add(ge.Name);
                    }
                }

                // Second pass: every group created above is looked up again and given its owner,
                // settings and members from the manifest.
                foreach (string groupName in allNewGroups)
                {
                    // The manifest collection is indexed by name; the name came from the same
                    // collection, so the element is present.
                    BRIRERELGroupElement ge = groups[groupName];
                    SPGroup group = context.Web.SiteGroups[groupName];

                    UpdateSiteGroup(context.Web, ge, group);
                }

                // clean up
                dic.Clear();
            }

            /// <summary>
            /// Updates the site siteGroup to match the manifest settings.
            /// </summary>
            /// <param name="web">The web.</param>
            /// <param name="ge">The manifest group.</param>
            /// <param name="sg">The SharePoint group.</param>
            private void UpdateSiteGroup(SPWeb web, BRIRERELGroupElement ge, SPGroup sg)
            {
                // Same pattern as UpdateSiteUser: collect changes, then save once with sg.Update.
                bool update = false;
                // A null manifest description leaves the site value untouched; an empty one still
                // replaces it.
                if (ge.Description != null)
                {
                    if (sg.Description == null || !sg.Description.Equals(ge.Description))
                    {
                        sg.Description = ge.Description;
                        update = true;
                    }
                }

                if (ge.RequestToJoinLeaveEmail != null)
                {
                    if (sg.RequestToJoinLeaveEmailSetting == null ||
                        !sg.RequestToJoinLeaveEmailSetting.Equals(ge.RequestToJoinLeaveEmail))
                    {
                        sg.RequestToJoinLeaveEmailSetting = ge.RequestToJoinLeaveEmail;
                        update = true;
                    }
                }

                SPMember owner = sg.Owner;
                // An owner ID of zero or less means the manifest names no owner, and the current
                // owner is kept.
                if (ge.Owner > 0)
                {
                    if (owner == null || owner.ID != ge.Owner)
                    {
                        // If the owner cannot be resolved, the old owner stays and no warning is
                        // raised.
                        owner = GetGroupOwner(web, ge);
                        if (owner != null)
                        {
                            // Changing the owner sets the update flag, so the owner change is
                            // saved by Update.
                            sg.Owner = owner;
                            update = true;
                        }
                    }
                }

                // Current members keyed by exact login; each one the manifest still wants is
                // removed from this table, and whatever remains at the end is taken out of the
                // group.
                var siteGroupUsers = new Hashtable();
                foreach (SPUser siteGroupUser in sg.Users)
                {
                    siteGroupUsers.Add(siteGroupUser.LoginName, siteGroupUser);
                }

                // Example: site members {a, b}, manifest {b, c}: b is kept, c is added, a is
                // removed.
                foreach (BRIRERELMemberElement gm in ge.Members)
                {
                    SPUser user;
                    // Manifest members that cannot be resolved to a site user are skipped without
                    // a warning.
                    if (GetSiteUser(web, gm.UserId, out user))
                    {
                        if (siteGroupUsers.ContainsKey(user.LoginName))
                        {
                            siteGroupUsers.Remove(user.LoginName);
                        }
                        else
                        {
                            log.Debug("Adding site siteGroup siteUser: " + user.LoginName);
                            sg.AddUser(user);
                            update = true;
                        }
                    }
                }

                // Remove any a extra users
                if (siteGroupUsers.Count > 0)
                {
                    // Removal goes through sg.RemoveUser while only reading the table, so the loop
                    // over its values stays valid.
                    foreach (SPUser u in siteGroupUsers.Values)
                    {
                        log.Debug("Removing site siteGroup siteUser: " + u.LoginName);
                        sg.RemoveUser(u);
                        update = true;
                    }
                }

                // Member changes also set the flag, so any change to membership ends with one
                // sg.Update.
                if (update)
                {
                    log.Debug("Updating site siteGroup " + ge.Name);
                    sg.Update();
                }

                // clean up
                siteGroupUsers.Clear();
            }

            /// <summary>
            /// Gets the group owner.
            /// </summary>
            /// <param name="web">The web.</param>
            /// <param name="ge">The ge.</param>
            /// <returns></returns>
            private SPMember GetGroupOwner(SPWeb web, BRIRERELGroupElement ge)
            {
                // OwnerIsUser decides whether ge.Owner is read as a user ID or a group ID; a null
                // result lets the caller pick a fallback or keep the old owner.
                if (ge.OwnerIsUser)
                {
                    SPUser user;
                    if (GetSiteUser(web, ge.Owner, out user))
                    {
                        return user;
                    }
                }
                else
                {
                    SPGroup group;
                    if (GetSiteGroup(web, ge.Owner, out group))
                    {
                        return group;
                    }
                }

                return null;
            }

            /// <summary>
            /// Imports the role assignments.
            /// </summary>
            /// <param name="web">The web.</param>
            private void ImportRoleAssignments(BRIRERELWebElement web)
            {
                // Role assignments already marked processed are skipped, so a repeated call for
                // the same element does nothing.
                if (IsProcessed(web.RoleAssignments))
                {
                    return;
                }

                BRIRERELUrl webUrl = MapUrl(web.ServerUrl);
                BRIRERELContext context = GetContext(webUrl);

                log.Info("Importing role assignments for the Web site @ " + webUrl);

                SPWeb w = context.Web;
                // BreakRoleInheritance(false) gives the web its own assignments without copying
                // the parent's; if it already has unique assignments they are kept and matched
                // against the manifest.
                if (!w.HasUniqueRoleAssignments)
                {
                    log.Debug("Breaking role inheritance");
                    w.BreakRoleInheritance(false); // No need to copy role definitions.
                }

                ImportRoleAssignments(
                    context, 
                    web.RoleAssignments, 
                    w.RoleAssignments, 
                    IsOverwritable(BRIRERELDeploymentElements.WebRoleAssignments));

                // Marked only after the import, so an exception on the way leaves it unmarked.
                MarkProcessed(web.RoleAssignments);
            }

            /// <summary>
            /// Same steps as the web overload, but on the list found by its canonical path in the
            /// parent web, under the list overwrite setting.
            /// </summary>
            private void ImportRoleAssignments(BRIRERELListElement list)
            {
                if (IsProcessed(list.RoleAssignments))
                {
                    return;
                }

                // The context comes from the parent web's URL, since the list is opened from that
                // web.
                BRIRERELUrl webUrl = MapUrl(list.ParentWeb.ServerUrl);
                BRIRERELContext context = GetContext(webUrl);

                BRIRERELUrl listUrl = MapUrl(list.ServerUrl);
                log.Info("Importing role assignments for the list @ " + listUrl);

                SPList l = context.Web.GetList(listUrl.CanonicalPath);
                if (!l.HasUniqueRoleAssignments)
                {
                    log.Debug("Breaking role inheritance");
                    l.BreakRoleInheritance(false); // No need to copy role definitions.
                }

                ImportRoleAssignments(
                    context, 
                    list.RoleAssignments, 
                    l.RoleAssignments, 
                    IsOverwritable(BRIRERELDeploymentElements.ListRoleAssignments));

                MarkProcessed(list.RoleAssignments);
            }

            /// <summary>
            /// Unlike webs and lists, an item is always reset and re-broken, so it never keeps its
            /// own earlier assignments before the manifest ones are applied.
            /// </summary>
            private void ImportRoleAssignments(
                BRIRERELContext context, 
                BRIRERELListItemElement item, 
                SPListItem newItem)
            {
                log.Debug("Importing role assignments to item {0}", newItem.Url);

                // Resetting first means the following BreakRoleInheritance acts on an item that
                // inherits, even if it already had unique assignments.
                if (newItem.HasUniqueRoleAssignments)
                {
                    // Force 'inherit from parent'
                    newItem.ResetRoleInheritance();
                }

                // Start with a clean set of role assignment, then add as defined in manifest.
                newItem.BreakRoleInheritance(false);

                // No need to copy role definitions.
                ImportRoleAssignments(
                    context, 
                    item.RoleAssignments, 
                    newItem.RoleAssignments, 
                    IsOverwritable(BRIRERELDeploymentElements.ListItemRoleAssignments));
            }

            /// <summary>
            /// Indexes the current assignments, then applies each manifest assignment in turn
            /// against that index and the web's role definitions.
            /// </summary>
            private void ImportRoleAssignments(
                BRIRERELContext context, 
                IEnumerable<BRIRERELRoleAssignmentElement> settings, 
                SPRoleAssignmentCollection existingRoleAssignments, 
                bool useExistingAssignment)
            {
                // Keys are "u" or "g" plus the principal ID, so a user and a group with the same
                // number do not clash; members that are neither are not indexed.
                var existingAssignments = new Hashtable();
                foreach (SPRoleAssignment assignment in existingRoleAssignments)
                {
                    var user = assignment.Member as SPUser;
                    if (user != null)
                    {
                        var key = "u" + user.ID;
                        existingAssignments.Add(key, assignment);
                        continue;
                    }

                    var group = assignment.Member as SPGroup;
                    if (group != null)
                    {
                        var key = "g" + group.ID;
                        existingAssignments.Add(key, assignment);
                        continue;
                    }
                }

                SPRoleDefinitionCollection definitions = context.Web.RoleDefinitions;
                // Each manifest assignment is handled on its own; a warning for one does not stop
                // the rest unless HaltOnWarning throws.
                foreach (BRIRERELRoleAssignmentElement sra in settings)
                {
                    ImportRoleAssignment(
                        context, definitions, existingAssignments, sra, existingRoleAssignments, useExistingAssignment);
                }
            }

            /// <summary>
            /// Resolves the manifest principal, decides whether the assignment is new, changed or
            /// unchanged, binds the role definitions and saves. The result is Add when no
            /// assignment exists, Update when one exists, overwrite is allowed and its bindings
            /// differ, and None otherwise.
            /// </summary>
            private void ImportRoleAssignment(
                BRIRERELContext context, 
                SPRoleDefinitionCollection allRoleDefinitions, 
                Hashtable existingAssignments, 
                BRIRERELRoleAssignmentElement sra, 
                SPRoleAssignmentCollection existingRoleAssignments, 
                bool useExistingAssignment)
            {
                // Principal ids over 1000000000 (1 billion) are reserved for SharePoint internal uses and should not be used by custom scripts.
                if (sra.Principal > 1000000000)
                {
                    return;
                }

                string key;
                SPPrincipal principal;

                if (sra.Type == BRIRERELPrincipalType.Group)
                {
                    SPGroup group;
                    BRIRERELGroupElement groupSetting;
                    // A failed lookup is split into two cases: the principal ID is not in the
                    // manifest at all, or the manifest names a group that the site does not have.
                    if (!GetSiteGroup(context.Web, sra.Principal, out group, out groupSetting))
                    {
                        // A null groupSetting means the manifest itself has no group with this ID,
                        // which is reported as a manifest error.
                        if (groupSetting == null)
                        {
                            string warning =
                                string.Format(
                                    "Manifest error! Cannot find the Site group with principal id '{0}'", 
                                    sra.Principal);
                            if (Settings.HaltOnWarning)
                            {
                                throw new BRIRERELImportException(sra, warning);
                            }

                            log.Warn(warning);
                            SignalWarning(sra, warning);
                            return;
                        }

                        string warningNotFound = string.Format("Cannot find the Site group '{0}'", groupSetting.Name);
                        if (Settings.HaltOnWarning)
                        {
                            throw new BRIRERELImportException(sra, warningNotFound);
                        }

                        SignalWarning(sra, warningNotFound);
                        return;
                    }

                    principal = group;
                    // Built the same way as the keys in the index, so an existing assignment is
                    // found by principal ID and kind.
                    key = "g" + principal.ID;
                }
                else
                {
                    // SPPrincipalType.User
                    SPUser user;
                    BRIRERELUserElement userSetting;
                    // Same two-case split as for groups, using the manifest user's login in the
                    // not-found message.
                    if (!GetSiteUser(context.Web, sra.Principal, out user, out userSetting))
                    {
                        if (userSetting == null)
                        {
                            string warning =
                                string.Format("Manifest error! Cannot find the Site User with principal id '{0}'", sra.Principal);
                            if (Settings.HaltOnWarning)
                            {
                                throw new BRIRERELImportException(sra, warning);
                            }

                            log.Warn(warning);
                            SignalWarning(sra, warning);
                            return;
                        }

                        string warningNotFound = string.Format("Cannot find the Site user '{0}'", userSetting.Login);

                        if (Settings.HaltOnWarning)
                        {
                            throw new BRIRERELImportException(sra, warningNotFound);
                        }

                        log.Debug(warningNotFound);
                        SignalWarning(sra, warningNotFound);
                        return;
                    }

                    principal = user;
                    key = "u" + principal.ID;
                }

                // None stays when an assignment exists but overwrite is off, so existing
                // assignments are never changed in that case.
                var imported = ImportType.None;
                var existingRoleAssignment = existingAssignments[key] as SPRoleAssignment;

                if (existingRoleAssignment != null && useExistingAssignment)
                {
                    // A count mismatch is enough to rebuild: all bindings are dropped and re-added
                    // from the manifest below.
                    if (sra.RoleDefinitionBindings.Count != existingRoleAssignment.RoleDefinitionBindings.Count)
                    {
                        // Role Definition count is different
                        imported = ImportType.Update;
                        existingRoleAssignment.RoleDefinitionBindings.RemoveAll();
                    }
                    else
                    {
                        // Each manifest binding must match some existing binding by name (ignoring
                        // case) or by exact base permissions; the first one with no match triggers
                        // a rebuild.
                        foreach (BRIRERELRoleDefinitionElement rd in sra.RoleDefinitionBindings)
                        {
                            int found = 0;
                            foreach (SPRoleDefinition erd in existingRoleAssignment.RoleDefinitionBindings)
                            {
                                // Example: manifest {Read, Contribute}, site {Read, Design}:
                                // counts are both 2, Read matches by name, Contribute matches
                                // nothing unless Design has the same permissions, so bindings are
                                // cleared and the state becomes Update.
                                if (erd.Name.Equals(rd.Name, StringComparison.OrdinalIgnoreCase)
                                    || erd.BasePermissions == (SPBasePermissions)rd.Permissions)
                                {
                                    ++found;
                                    break;
                                }
                            }

                            // found is only ever 0 or 1, since the inner loop stops at the first
                            // match.
                            if (found <= 0)
                            {
                                // Role Definition doesn't match
                                imported = ImportType.Update;
                                existingRoleAssignment.RoleDefinitionBindings.RemoveAll();
                                break;
                            }
                        }
                    }
                }
                else if (existingRoleAssignment == null)
                {
                    // New 
                    existingRoleAssignment = new SPRoleAssignment(principal);
                    // The new assignment is not yet attached; it is added to the collection after
                    // its bindings are set.
                    imported = ImportType.Add;
                }

                if (imported != ImportType.None)
                {
                    // Bindings are resolved against the web's role definitions: first by name
                    // ignoring case, then by equal base permissions.
                    foreach (BRIRERELRoleDefinitionElement rd in sra.RoleDefinitionBindings)
                    {
                        SPRoleDefinition ird = null;
                        foreach (SPRoleDefinition ard in allRoleDefinitions)
                        {
                            if (ard.Name.Equals(rd.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                ird = ard;
                                break;
                            }
                        }

                        if (ird == null)
                        {
                            foreach (SPRoleDefinition ard in allRoleDefinitions)
                            {
                                if (ard.BasePermissions == (SPBasePermissions)rd.Permissions)
                                {
                                    ird = ard;
                                    break;
                                }
                            }
                        }

                        // A definition with Id 1073741825 is matched but never bound, and no
                        // warning is raised for it.
                        if (ird != null && ird.Id != 1073741825)
                        {
                            existingRoleAssignment.RoleDefinitionBindings.Add(ird);
                        }
                        else if (ird == null)
                        {
                            // Only a definition that no name or permission matches raises a
                            // warning; the other bindings of the same assignment are still added.
                            string warning =
                                string.Format("Cannot find the role definition '{0}'", rd.Name);
                            if (Settings.HaltOnWarning)
                            {
                                throw new BRIRERELImportException(sra, warning);
                            }

                            log.Debug(warning);
                            SignalWarning(sra, warning);
                        }
                    }
                }

                if (imported == ImportType.Add)
                {
                    log.Debug("Adding role assignment for {0}", principal.Name);
                    // A new assignment is saved by adding it to the securable object's collection.
                    existingRoleAssignments.Add(existingRoleAssignment);
                }
                else if (imported == ImportType.Update)
                {
                    log.Debug("Updating role assignment for {0}", principal.Name);
                    // An existing assignment whose bindings were cleared and rebound is saved with
                    // its own Update.
                    existingRoleAssignment.Update();
                }
            }

            /// <summary>
            /// Imports the lists.
            /// </summary>
            /// <param name="web">The web.</param>
            private void ImportLists(BRIRERELWebElement web)
            {
                // Lists marked as dependencies are skipped here; each other list goes through
                // ImportList.
                if (web.HasLists && IsIncluded(BRIRERELDeploymentElements.Lists))
                {
                    log.Debug("Importing lists");
                    foreach (BRIRERELListElement list in web.Lists)
                    {
                        if (list.IsDependency)
                        {
                            continue;
                        }

                        ImportList(list);
                    }
                }
            }

            /// <summary>
            /// Imports the list.
            /// </summary>
            /// <param name="list">The list.</param>
            private void ImportList(BRIRERELListElement list)
            {
                // A system context is used here, where the user and group imports use GetContext.
                BRIRERELUrl siteUrl = MapUrl(list.ServerUrl);
                BRIRERELContext context = SystemContextForUrl(siteUrl);
                SPList newList = null;

                // With lists excluded, the list itself is not created or changed, but its role
                // assignments, content types and views may still be imported below.
                if (IsIncluded(BRIRERELDeploymentElements.Lists))
                {
                    OnElementImporting(list, siteUrl);

                    // TryGetList returns null for a missing list, which selects the create branch.
                    newList = context.Web.TryGetList(siteUrl.Path);

                    // We don't want to update fields once we've imported the list structure.
                    bool updateFields = IsOverwritable(BRIRERELDeploymentElements.Lists);
                    if (newList == null)
                    {
                        log.Info("Creating list '{0}'", siteUrl);
                        // The template is given by feature ID and base template ID, and the
                        // document template ID is formatted with the invariant culture.
                        Guid id = context.Web.Lists.Add(
                            list.Title,
                            list.Description,
                            list.Url,
                            list.FeatureId.ToString(),
                            list.BaseTemplateId,
                            list.DocTemplateId.ToString(CultureInfo.InvariantCulture),
                            list.OnQuickLaunch ? SPListTemplate.QuickLaunchOptions.On : SPListTemplate.QuickLaunchOptions.Off);

                        newList = context.Web.Lists[id];
                        // A list made in this run always gets its settings and columns, whatever
                        // the overwrite setting.
                        updateFields = true;
                    }
                    else if (!updateFields)
                    {
                        log.Info("Skipping import of list '{0}' - it already exists", siteUrl);
                    }

                    // Settings are applied before columns, so content-type and versioning flags
                    // are in place when fields are added.
                    if (updateFields)
                    {
                        ImportListSettings(list, newList);

                        if (list.HasFields)
                        {
                            ImportListFields(list, newList);
                        }
                    }
                }

                if (list.HasRoleAssignments && IsIncluded(BRIRERELDeploymentElements.ListRoleAssignments))
                {
                    ImportRoleAssignments(list);
                }

                if (list.HasContentTypes && IsIncluded(BRIRERELDeploymentElements.ListContentTypes))
                {
                    ImportListContentTypes(list);
                }

                if (list.HasViews && IsIncluded(BRIRERELDeploymentElements.ListViews))
                {
                    ImportListViews(list);
                }

                // The list is marked processed whether or not its own structure was imported.
                MarkProcessed(list);

                // merge the provider data
                if (IsIncluded(BRIRERELDeploymentElements.Lists))
                {
                    // Listeners get the list that was created or found; only in this branch is
                    // newList set.
                    OnElementImported(list, new BRIRERELImportedElement(null, null, newList), siteUrl);

                    SignalListProgress();
                }
            }

            /// <summary>
            /// Imports the list settings to match the manifest.
            /// </summary>
            /// <param name="list">The list.</param>
            /// <param name="listWebCache">The list.</param>
            private void ImportListSettings(BRIRERELListElement list, SPList listWebCache)
            {
                // Each setting is compared with the manifest and only changed ones are written,
                // followed by a single Update.
                bool update = false;
                if (listWebCache.EnableFolderCreation != list.EnableFolderCreation)
                {
                    listWebCache.EnableFolderCreation = list.EnableFolderCreation;
                    update = true;
                }

                if (listWebCache.ContentTypesEnabled != list.EnableContentTypes)
                {
                    listWebCache.ContentTypesEnabled = list.EnableContentTypes;
                    update = true;
                }

                if (listWebCache.EnableVersioning != list.EnableVersioning)
                {
                    listWebCache.EnableVersioning = list.EnableVersioning;
                    update = true;
                }

                if (listWebCache.EnableMinorVersions != list.EnableMinorVersions)
                {
                    listWebCache.EnableMinorVersions = list.EnableMinorVersions;
                    update = true;
                }

                // A version limit is applied only when versioning is on in the manifest and the
                // limit is above zero; zero leaves the current limit.
                if (list.EnableVersioning && list.MajorVersionLimit > 0
                    && list.MajorVersionLimit != listWebCache.MajorVersionLimit)
                {
                    listWebCache.MajorVersionLimit = list.MajorVersionLimit;
                    update = true;
                }

                // The manifest's minor limit is stored as MajorWithMinorVersionsLimit, the number
                // of major versions that keep drafts.
                if (list.EnableMinorVersions && list.MinorVersionLimit > 0
                    && list.MinorVersionLimit != listWebCache.MajorWithMinorVersionsLimit)
                {
                    listWebCache.MajorWithMinorVersionsLimit = list.MinorVersionLimit;
                    update = true;
                }

                if (listWebCache.EnableModeration != list.EnableModeration)
                {
                    listWebCache.EnableModeration = list.EnableModeration;
                    update = true;
                }

                if (listWebCache.ForceCheckout != list.ForceCheckout)
                {
                    listWebCache.ForceCheckout = list.ForceCheckout;
                    update = true;
                }

                if (listWebCache.EnableAssignToEmail != list.EnableAssignToEmail)
                {
                    listWebCache.EnableAssignToEmail = list.EnableAssignToEmail;
                    update = true;
                }

                if (update)
                {
                    log.Info("Updating list settings on '{0}'", MapUrl(list.ServerUrl));
                    listWebCache.Update();
                }
            }

            /// <summary>
            /// Imports the list fields to match the manifest.
            /// </summary>
            /// <param name="list">The list.</param>
            /// <param name="spList">The list.</param>
            private void ImportListFields(BRIRERELListElement list, SPList spList)
            {
                // The parent web's context supplies the site columns used for missing list
                // columns.
                DeploymentContext context = GetContext(list.ParentWeb);

                // Each field is stored twice, under its Guid and under its lower-cased internal
                // name; the key types differ, so the two never clash.
                var fieldMap = new Hashtable();
                foreach (Microsoft.SharePoint.SPField field in spList.Fields)
                {
                    fieldMap.Add(field.Id, field);
                    fieldMap.Add(field.InternalName.ToLower(), field);
                }

                foreach (BRIRERELFieldElement columnSetting in list.Fields)
                {
                    // Lookup is by name first, then by ID, so a column renamed in the manifest but
                    // with the same ID still counts as existing.
                    var columnField = fieldMap[columnSetting.Name.ToLower()] as SPField
                                      ?? fieldMap[columnSetting.Id] as SPField;

                    if (columnField == null)
                    {
                        log.Debug("Importing list column '{0}'", columnSetting.Name);

                        // A site column with the manifest name is added as is; only when none
                        // exists is the column built from schema XML.
                        SPField siteColumn = context.AnnotationFields[columnSetting.Name];

                        if (siteColumn != null)
                        {
                            spList.Fields.Add(siteColumn);
                        }
                        else
                        {
                            // A calculated column with a formula is created with a placeholder
                            // formula and its real formula is set later by a commit step, after
                            // the other columns exist.
                            if (columnSetting.Type == SPFieldType.Calculated)
                            {
                                //attempted workaround to format related problems
                                var calculatedField = (BRIRERELFieldCalculatedElement)columnSetting;

                                if (!string.IsNullOrEmpty(calculatedField.Formula))
                                {
                                    // The step gets the original element, so it keeps the real
                                    // formula while the copy below is changed.
                                    commitActions.Add(new CalculatedFieldStep(this, calculatedField, spList));

                                    //workaround is to create field with default value instead formula
                                    calculatedField = (BRIRERELFieldCalculatedElement)columnSetting.Copy();
                                    calculatedField.Formula = "=1";
                                }

                                string calculatedFieldSchemaXml = calculatedField.ToSchemaXml();
                                log.Debug("Schema XML '{0}'", calculatedFieldSchemaXml);

                                // AddFieldInternalNameHint makes the schema's Name the internal
                                // name, which the name-based lookups here rely on.
                                spList.Fields.AddFieldAsXml(calculatedFieldSchemaXml, false, SPAddFieldOptions.AddFieldInternalNameHint);
                            }
                            else
                            {
                                string schemaXml = columnSetting.ToSchemaXml();
                                log.Debug("Schema XML '{0}'", schemaXml);

                                spList.Fields.AddFieldAsXml(schemaXml, false, SPAddFieldOptions.AddFieldInternalNameHint);
                            }
                        }

                        // A lookup column is wired to its target list after it is added, whether
                        // it came from a site column or from schema XML.
                        if (columnSetting.Type == SPFieldType.Lookup)
                        {
                            UpdateSPFieldLookup(context, spList, (BRIRERELFieldLookupElement)columnSetting);
                        }
                    }
                    else
                    {
                        // Existing columns are only updated, never removed or recreated.
                        UpdateSPField(columnSetting, columnField);
                    }
                }
            }

            /// <summary>
            /// Points a lookup column at its target web, list and field, reading the column back by
            /// internal name.
            /// </summary>
            private void UpdateSPFieldLookup(
                BRIRERELContext context, SPList spList, BRIRERELFieldLookupElement columnSetting)
            {
                SPWeb lookupWeb = null;
                BRIRERELUrl lookupListUrl = null;
                try
                {
                    Guid webId;
                    Guid listId;

                    // "Self" makes the column look up the list it belongs to, in the same web.
                    if ("Self".Equals(columnSetting.LookupList))
                    {
                        webId = context.Web.ID;
                        listId = spList.ID;
                    }
                    else
                    {
                        lookupListUrl = MapUrl(columnSetting.LookupList);
                        string lookupListServerPath = lookupListUrl.Path;

                        // OpenWeb returns a new SPWeb, which is disposed in the finally block so
                        // it is released even when the lookup fails.
                        lookupWeb = context.Site.OpenWeb(lookupListServerPath);
                        webId = lookupWeb.ID;
                        listId = lookupWeb.GetList(lookupListServerPath).ID;
                    }

                    var columnLookup = (SPFieldLookup)spList.Fields.GetFieldByInternalName(columnSetting.Name);
                    columnLookup.LookupWebId = webId;
                    // LookupList takes the list ID as a string.
                    columnLookup.LookupList = listId.ToString();
                    columnLookup.LookupField = columnSetting.LookupField;
                    columnLookup.RelationshipDeleteBehavior = columnSetting.RelationshipDeleteBehavior;
                    columnLookup.Update();
                }
                catch (IOException ex)
                {
                    string warning = string.Format(
                        "Could not find the lookup list '{0}' on the lookup field '{1}'", lookupListUrl, columnSetting.Name);
                    if (Settings.HaltOnWarning)
                    {
                        throw new BRIRERELImportException(columnSetting, warning, ex);
                    }

                    log.Warn(warning);
                    SignalWarning(columnSetting, warning);
                }
                finally
                {
                    if (lookupWeb != null)
                    {
                        lookupWeb.Dispose();
                    }
                }
            }

            /// <summary>
            /// Same compare-then-save pattern as the other update helpers; empty title, description
            /// or default value in the manifest keep the site values.
            /// </summary>
            private void UpdateSPField(BRIRERELFieldElement columnSetting, SPField spColumn)
            {
                bool update = false;
                if (!string.IsNullOrEmpty(columnSetting.Title) && columnSetting.Title != spColumn.Title)
                {
                    spColumn.Title = columnSetting.Title;
                    update = true;
                }

                if (!string.IsNullOrEmpty(columnSetting.Description)
                    && columnSetting.Description != spColumn.Description)
                {
                    spColumn.Description = columnSetting.Description;
                    update = true;
                }

                // Required is always synced, so a manifest column without it makes the site column
                // optional.
                if (columnSetting.Required != spColumn.Required)
                {
                    spColumn.Required = columnSetting.Required;
                    update = true;
                }

                if (!string.IsNullOrEmpty(columnSetting.DefaultValue)
                    && columnSetting.DefaultValue != spColumn.DefaultValue)
                {
                    spColumn.DefaultValue = columnSetting.DefaultValue;
                    update = true;
                }

                // A Choice column requires the manifest element to be a choice element; the cast
                // throws otherwise.
                if (spColumn.Type == SPFieldType.Choice)
                {
                    var choiceSetting = (BRIRERELFieldChoiceElement)columnSetting;
                    var spField = (SPFieldChoice)spColumn;

                    // The choice element is passed as a multi-choice element, so both kinds share
                    // the choice comparison below.
                    if (UpdateChoiceFieldChoices(choiceSetting, spField))
                    {
                        update = true;
                    }

                    if (!string.IsNullOrEmpty(choiceSetting.EditFormat))
                    {
                        if (choiceSetting.EditFormat != spField.EditFormat.ToString())
                        {
                            // Any edit format other than Dropdown becomes radio buttons.
                            if (choiceSetting.EditFormat == SPChoiceFormatType.Dropdown.ToString())
                            {
                                spField.EditFormat = SPChoiceFormatType.Dropdown;
                            }
                            else
                            {
                                spField.EditFormat = SPChoiceFormatType.RadioButtons;
                            }

                            update = true;
                        }
                    }
                }
                // MultiChoice columns sync their choices but have no edit format.
                if (spColumn.Type == SPFieldType.MultiChoice)
                {
                    var choiceSetting = (BRIRERELFieldMultiChoiceElement)columnSetting;
                    var spField = (SPFieldMultiChoice)spColumn;

                    if (UpdateChoiceFieldChoices(choiceSetting, spField))
                    {
                        update = true;
                    }
                }

                if (update)
                {
                    log.Debug("Updating list column '{0}'", columnSetting.Name);
                    spColumn.Update();
                }
            }

            /// <summary>
            /// Returns whether the choices were replaced; the caller saves them with Update.
            /// </summary>
            private bool UpdateChoiceFieldChoices(
                BRIRERELFieldMultiChoiceElement columnSetting, SPFieldMultiChoice spField)
            {
                // Starts as changed, so a difference in count replaces the choices without
                // comparing them.
                var changed = true;

                if (columnSetting.Choices.Count == spField.Choices.Count)
                {
                    changed = false;

                    int i = 0;
                    foreach (BRIRERELStringElement element in columnSetting.Choices)
                    {
                        // The comparison is in order and case-sensitive: manifest [A, B] against
                        // site [B, A] counts as changed.
                        if (!element.Value.Equals(spField.Choices[i++]))
                        {
                            changed = true;
                            break;
                        }
                    }
                }

                if (changed)
                {
                    // The list is cleared and refilled in manifest order, so choices missing from
                    // the manifest are removed.
                    spField.Choices.Clear();
                    foreach (BRIRERELStringElement element in columnSetting.Choices)
                    {
                        spField.Choices.Add(element.Value);
                    }
                }

                return changed;
            }
        }
    }
}
