/*
 * Copies the data bands of one chosen profile view onto other profile views. The command prompts
 * for a source view and reads its bottom and top band item collections, then prompts for a
 * selection filtered to profile view entities. For each selected view other than the source, it
 * opens the view for write and builds new band collections for both locations. AddDataBandItems
 * fills them from the source, and only non-empty collections are written back before the
 * transaction commits.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Consulting.C3D.ProfileViewDataBandCopy;
public class Commands : IExtensionApplication
{
    public void Initialize()
    {
    }
    public void Terminate()
    {
    }
    [CommandMethod("ProfileViewDataBandCopy")]
    public void CmdProfileViewDataBandCopy()
    {
        Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        // The true flag makes the prompt accept only objects whose class is exactly ProfileView.
        PromptEntityOptions peo = new PromptEntityOptions("\nSelect Source Profile View: ");
        peo.SetRejectMessage("Only a Profile View object is allowed. \n");
        peo.AddAllowedClass(typeof(ProfileView), true);
        PromptEntityResult res = editor.GetEntity(peo);
        // A cancelled or failed pick ends the command with nothing changed.
        if (res.Status != PromptStatus.OK)
        {
            return;
        }
        ProfileView srcProfileView;
        ProfileViewBandItemCollection selectedSourceBottomBandItems;
        ProfileViewBandItemCollection selectedSourceTopBandItems;
        // This transaction only reads the source, so it is disposed without a commit.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            srcProfileView = res.ObjectId.GetObject(OpenMode.ForRead) as ProfileView;
            selectedSourceBottomBandItems = srcProfileView.Bands.GetBottomBandItems();
            selectedSourceTopBandItems = srcProfileView.Bands.GetTopBandItems();
        }
        // The DXF start code matches the entity type name, so the selection returns only profile
        // view entities.
        TypedValue[] filterlist = new TypedValue[1] { new TypedValue((int)DxfCode.Start, "AECC_PROFILE_VIEW")};
        SelectionFilter filter = new SelectionFilter(filterlist);
        PromptSelectionResult psr = editor.GetSelection(filter);
        if (psr.Status == PromptStatus.OK)
        {
            foreach (SelectedObject so in psr.Value)
            {
                ObjectId curId = so.ObjectId;
                // The source is skipped if it is also selected, so it is not rewritten with its
                // own bands.
                if (curId == res.ObjectId)
                {
                    continue;
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ProfileView myProfileView = tr.GetObject(curId, OpenMode.ForRead) as ProfileView;
                    // Setting bands changes the view, which needs write access.
                    if (!myProfileView.IsWriteEnabled)
                    {
                        myProfileView.UpgradeOpen();
                    }
                    ProfileViewBandItemCollection myBottomBandItems = myProfileView.Bands.GetBottomBandItems();
                    ProfileViewBandItemCollection myTopBandItems = myProfileView.Bands.GetTopBandItems();
                    myBottomBandItems = new ProfileViewBandItemCollection(myProfileView.ObjectId, BandLocationType.Bottom);
                    myTopBandItems = new ProfileViewBandItemCollection(myProfileView.ObjectId, BandLocationType.Top);
                    // If the source has three bottom bands, this adds three matching items to the
                    // new bottom collection.
                    AddDataBandItems(selectedSourceBottomBandItems, ref myBottomBandItems, db);
                    AddDataBandItems(selectedSourceTopBandItems, ref myTopBandItems, db);
                    // If the source has no bands at a location, the target keeps its existing
                    // bands there instead of having them cleared.
                    if (myBottomBandItems.Count > 0)
                    {
                        myProfileView.Bands.SetBottomBandItems(myBottomBandItems);
                    }
                    if (myTopBandItems.Count > 0)
                    {
                        myProfileView.Bands.SetTopBandItems(myTopBandItems);
                    }
                    tr.Commit();
                }
            }
        }
    }
    /// <summary>
    /// Adds one band per source item using the same style, then copies gap, profiles, labels and
    /// weeding onto it. Writing to bandItems[i] relies on the target starting with no items, so
    /// index i is the band just added. For example, two source bands give i = 0 and i = 1, each set
    /// right after its Add.
    /// </summary>
    public void AddDataBandItems(ProfileViewBandItemCollection srcBandItems, ref ProfileViewBandItemCollection bandItems, Database db)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            for (int i = 0; i < srcBandItems.Count; i++)
            {
                ProfileViewBandItem srcBandItem = srcBandItems[i];
                bandItems.Add(srcBandItem.BandStyleId);
                bandItems[i].Gap = srcBandItem.Gap;
                bandItems[i].Profile1Id = srcBandItem.Profile1Id;
                bandItems[i].Profile2Id = srcBandItem.Profile2Id;
                bandItems[i].ShowLabels = srcBandItem.ShowLabels;
                bandItems[i].Weeding = srcBandItem.Weeding;
                // Stagger settings are copied only for offset bands. Line height is copied only
                // when the source's stagger mode is not None.
                if (bandItems[i].BandType == BandType.LongitudinalSectionalOffset)
                {
                    bandItems[i].StaggerLabel = srcBandItem.StaggerLabel;
                    if (srcBandItem.StaggerLabel != StaggerLabelType.None)
                    {
                        bandItems[i].StaggerLineHeight = srcBandItem.StaggerLineHeight;
                    }
                }
            }
            tr.Commit();
        }
    }
}
