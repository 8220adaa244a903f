/*
 * A Civil 3D plug-in that keeps a "Depth To Invert" alignment style and profile-data band style in
 * the drawing. It also provides commands that turn pipe invert levels into a profile and show, in
 * a profile-view band, the depth between two profiles. On load, and whenever a document is
 * created, AddAlignmentStyle and createBand run; createBand rebuilds the band's label styles
 * through changeLabel and deleteLabel. InsertDepthToInvertBand takes the pressure and gravity
 * pipes shown in a picked profile view and collects invert points (elevation minus half the inner
 * diameter) at their start and end stations. It stores these points in a profile named "Invert
 * Level Profile" on the view's alignment and adds the band with that profile as its second
 * profile. UpdateProfile recomputes the same points and moves the existing PVIs of that profile,
 * while the static fields newProf and profileView carry the profile and view between the steps and
 * nested transactions of a command.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using System.Linq;
using Autodesk.Civil.DatabaseServices.Styles;
using System.Collections.Generic;

namespace ClassLibrarySOLTENIX
{
    public partial class Utilities : IExtensionApplication
    {
        /// <summary>
        /// Invert profile last opened by either command. InsertDTIInvertBand reads it after the
        /// transaction that opened it has committed, only for a null test and for its ObjectId,
        /// which becomes Profile2Id of the band. Being static, it keeps its value between command
        /// runs, so that null test also passes when an earlier run set it.
        /// </summary>
        public static Profile newProf;
        /// <summary>
        /// Profile view picked by the running command; each new transaction reopens it and
        /// reassigns this field, so later code works on the object opened by the newest
        /// transaction.
        /// </summary>
        public static ProfileView profileView;

        /// <summary>
        /// Runs once when the assembly is loaded, because the class implements
        /// IExtensionApplication. It prepares the drawing that is active at that moment, then
        /// subscribes so that drawings created later get the same styles.
        /// </summary>
        public void Initialize()
        {
            // Both helpers resolve MdiActiveDocument themselves, so at load time they act on
            // whichever drawing is active.
            AddAlignmentStyle();
            createBand();

            // Drawings created after loading are handled by DocumentManager_DocumentCreated;
            // without this subscription only the drawing active at load would receive the two
            // styles.
            AcApp.DocumentManager.DocumentCreated += new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreated);

            CivilDocument civilDoc;
            civilDoc = CivilApplication.ActiveDocument;
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // Switches the ambient slope display of the active drawing to percentage, so a rise of
            // 1 over a run of 50 shows as 2%. Only this call sets it; the document-created handler
            // does not, so drawings created later keep their own setting.
            civilDoc.Settings.DrawingSettings.AmbientSettings.Slope.Format.Value = SlopeFormatType.Percentage;
        }

        /// <summary>
        /// Required by IExtensionApplication; it does no work when the application shuts down.
        /// </summary>
        public void Terminate()
        {
        }
        /// <summary>
        /// Handler for DocumentCreated. The event is raised outside a command, so the new document
        /// is locked before the helpers write to a database, and the lock is released when the
        /// using block ends. The helpers resolve MdiActiveDocument rather than e.Document, so they
        /// write to whichever document is active when the event is raised.
        /// </summary>
        void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            using (e.Document.LockDocument())
            {
                // Same order as in Initialize: the alignment style first, then the band style with
                // its label edits.
                AddAlignmentStyle();
                createBand();
            }
        }

        /// <summary>
        /// Adds an alignment style named "Depth To Invert" with default settings unless one of that
        /// name exists. Because of the Contains test, repeated calls on the same drawing create it
        /// only once and print the message only once.
        /// </summary>
        public static void AddAlignmentStyle()
        {
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database civilDB = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
            string alignmentStyleName = "Depth To Invert";

            using (Transaction Tr = civilDB.TransactionManager.StartTransaction())
            {
                // Returning here leaves the using block without Commit, so the transaction is
                // aborted; nothing has been changed at that point.
                if (civDoc.Styles.AlignmentStyles.Contains(alignmentStyleName))
                    return;

                // Add creates the style with default properties; none of them are set afterwards.
                civDoc.Styles.AlignmentStyles.Add(alignmentStyleName);
                Tr.Commit();

                // The message is written after the commit, so it appears only when the style was
                // actually saved.
                ed.WriteMessage("Created alignment style:'" + alignmentStyleName + "'");
            }
        }


        /// <summary>
        /// Creates the profile-data band style "Depth To Invert" and configures its title and label
        /// styles. It runs as the CreateBand command and also from Initialize and the document
        /// handler. All changes happen in one transaction that is committed only at the end of the
        /// configuring branch, so any early return leaves the drawing unchanged.
        /// </summary>
        [CommandMethod("CreateBand")]
        public static void createBand()
        {
            CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database civilDB = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            using (Transaction Tr = civilDB.TransactionManager.StartTransaction())
            {

                // The new style goes into the profile-data band collection, the same collection
                // InsertDTIInvertBand later searches by name when it adds the band to a view.
                BandStyleCollection profileViewBandStyles = civDoc.Styles.BandStyles.ProfileViewProfileDataBandStyles;
                int bandStylesCount = 0;
                // If reading Count throws, the exception is swallowed and the count stays 0, which
                // skips creation below.
                try
                {
                    bandStylesCount = profileViewBandStyles.Count;
                }
                catch { }
                ObjectId bandStyleId = ObjectId.Null;
                string bandStyleName = "Depth To Invert";

                // An existing style of this name is kept as it is; the return aborts the
                // transaction, so running the command again never resets its settings.
                if (profileViewBandStyles.Contains(bandStyleName))
                    return;

                // The style is created only when the drawing already has at least one profile-data
                // band style; with none, the method ends without a message and the transaction is
                // aborted.
                if (bandStylesCount > 0)
                {

                    // Add returns the id of the new style, and ObjectId.GetObject opens it through
                    // the top transaction, which is Tr here, so every edit below belongs to Tr.
                    bandStyleId = profileViewBandStyles.Add(bandStyleName);
                    ProfileDataBandStyle b = null;
                    try
                    {
                        b = bandStyleId.GetObject(OpenMode.ForWrite) as ProfileDataBandStyle;
                    }
                    catch (CivilException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    // Band height and title-box width set the band's size; the title box and its
                    // text are placed at the bottom of the band.
                    b.BandHeight = 0.015;
                    b.TextBoxWidth = 0.05;
                    b.OffsetFromBand = 0.0;
                    b.TextBoxPosition = BandTitleBoxPosition.Bottom;
                    b.TextLocation = BandTitleTextLocation.Bottom;

                    LabelStyle T = null;
                    try
                    {
                        // The title label style is edited in place; its first text component
                        // becomes the band title.
                        T = b.TitleTextLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    }
                    catch (CivilException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    LabelStyleTextComponent compT = null;
                    try
                    {
                        // Index 0 takes the first text component only; any further text components
                        // of the title style are left as they are.
                        compT = T.GetComponents(LabelStyleComponentType.Text)[0].GetObject(OpenMode.ForWrite) as LabelStyleTextComponent;
                    }
                    catch (CivilException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    compT.Name = "Depth To Invert";
                    // The title reads "Depth To Invert", anchored at the bottom right with
                    // middle-left attachment and shifted 0.005 along X; its height of 0.0035
                    // matches the text height that changeLabel gives the depth labels.
                    compT.General.AnchorLocation.Value = AnchorPointType.BottomRight;
                    compT.Text.Contents.Value = "Depth To Invert";
                    compT.Text.Height.Value = 0.0035;
                    compT.Text.Attachment.Value = LabelTextAttachmentType.MiddleLeft;
                    compT.Text.XOffset.Value = 0.005;

                    LabelStyle eleLS = null;
                    //To change Style of Major Increase
                    try
                    {
                        // The major- and minor-increment labels, and further down the HGP label,
                        // are rebuilt by changeLabel so they show the depth value.
                        eleLS = b.MajorIncrementLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    }
                    catch (CivilException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                    changeLabel(civDoc, eleLS);

                    //To change Style of Minor Increase
                    eleLS = b.MinorIncrementLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    // Minor-increment labels get the same vertical depth text as the major ones.
                    changeLabel(civDoc, eleLS);

                    //To delete component of station equation value
                    eleLS = b.StationEquationLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    // deleteLabel strips the text components of the station-equation,
                    // incremental-distance and VGP label styles, so those labels show no text in
                    // the band.
                    deleteLabel(civDoc, eleLS);

                    //To delete component of incremental distance
                    eleLS = b.IncrementalDistanceLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    deleteLabel(civDoc, eleLS);

                    // The HGP label style gets the same depth text as the increment labels.
                    eleLS = b.HGPLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    changeLabel(civDoc, eleLS);

                    //To delete component of VGP
                    eleLS = b.VGPLabelStyleId.GetObject(OpenMode.ForWrite) as LabelStyle;
                    deleteLabel(civDoc, eleLS);

                    // The commit sits inside the count branch, so the style and all label edits
                    // are saved together; the confirmation message follows only after it.
                    Tr.Commit();

                    ed.WriteMessage("Created band style for profile data:'" + bandStyleName + "'");

                }

            }
        }

        /// <summary>
        /// Replaces every text component of a label style with a single text component named "Depth
        /// To Invert". That component shows the difference between the band's two profile
        /// elevations and is written vertically. Names are read in one pass and removed in a
        /// second, because RemoveComponent takes a component name rather than an id.
        /// </summary>
        public static void changeLabel(CivilDocument civDoc, LabelStyle labelStyleband)
        {
           
            // Only text components are collected, so components of other types in the style stay
            // in place.
            ObjectIdCollection eleLScolOID = labelStyleband.GetComponents(LabelStyleComponentType.Text);
            List<string> eleLScolName = new List<string>();
            foreach (var id in eleLScolOID)
            {
                LabelStyleTextComponent comp = null;
                try
                {
                    comp = id.GetObject(OpenMode.ForRead) as LabelStyleTextComponent;
                }
                catch (CivilException ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                // Names are read with ForRead; nothing is changed until the removal loop below.
                eleLScolName.Add(comp.Name);
            }

            // A failed removal is reported in a message box, and the loop goes on with the next
            // name.
            for (int i = 0; i < eleLScolName.Count; i++)
            {
                try
                {
                    labelStyleband.RemoveComponent(eleLScolName[i]);
                }
                catch (CivilException ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            // Once the removals succeed, the new component is the only text component, which is
            // why index 0 is opened below.
            labelStyleband.AddComponent("Depth To Invert", LabelStyleComponentType.Text);
            LabelStyleTextComponent comp2 = null;
            try
            {
                comp2 = labelStyleband.GetComponents(LabelStyleComponentType.Text)[0].GetObject(OpenMode.ForWrite) as LabelStyleTextComponent;
            }
            catch (CivilException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            comp2.Name = "Depth To Invert";
            comp2.General.AnchorLocation.Value = AnchorPointType.TopCenter;
            // The expression subtracts Profile2's elevation from Profile1's at each label
            // position. InsertDTIInvertBand sets Profile1 to the profile the user picks and
            // Profile2 to the invert profile, so a picked profile at 12.00 over an invert at 9.85
            // is labelled about 2.15. The bracketed format codes are passed to Civil 3D as they
            // are.
            comp2.Text.Contents.Value = "<[Profile1 Elevation Minus Profile2 Elevation(Um|P2|RN|AP|GC|UN|Sn|OF)]>";
            comp2.Text.Height.Value = 0.0035;
            // PI/2 radians is 90 degrees, so the text runs vertically, attached at its bottom
            // centre to the top-centre anchor set above.
            comp2.Text.Angle.Value = Math.PI / 2;
            comp2.Text.Attachment.Value = LabelTextAttachmentType.BottomCenter;

        }

        /// <summary>
        /// Removes every text component of a label style by name, in the same two passes as
        /// changeLabel, and adds nothing back, so each component whose removal succeeds is gone
        /// from the label.
        /// </summary>
        public static void deleteLabel(CivilDocument civDoc, LabelStyle labelStyleband) 
        {
            
             ObjectIdCollection eleLScolOID = labelStyleband.GetComponents(LabelStyleComponentType.Text);
            List<string> eleLScolName = new List<string>();
            foreach (var id in eleLScolOID)
            {
                LabelStyleTextComponent comp = null;
                try
                {
                    comp = id.GetObject(OpenMode.ForRead) as LabelStyleTextComponent;
                }
                catch (CivilException ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                eleLScolName.Add(comp.Name);
            }

            for (int i = 0; i < eleLScolName.Count; i++)
            {
                try
                {
                    // As in changeLabel, a failure here only shows a message and the loop
                    // continues.
                    labelStyleband.RemoveComponent(eleLScolName[i]);
                }
                catch (CivilException ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }



        /// <summary>
        /// Runs as InsertDepthToInvertBand. The user picks a profile view; the invert profile is
        /// then filled from pressure pipes in Tr and from gravity pipes in a transaction trs nested
        /// in Tr. If any pipe gave data, Tr2 finds the band style, asks for a second profile and
        /// adds the band. Tr is committed only in that last branch, so when no pipe yields data, or
        /// the second prompt is cancelled, the nested work is rolled back with Tr.
        /// </summary>
        [CommandMethod("InsertDepthToInvertBand")]
        public static void InsertDTIInvertBand()
        {

            try
            {
                CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                Document doc = AcApp.DocumentManager.MdiActiveDocument;
                Database civilDB = doc.Database;
                Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

                // Set to true as soon as one pipe is read, and back to false after a read failure;
                // it decides whether the band step runs and whether Tr is committed.
                bool EnableProfile = false; 

                PromptEntityResult entPrompt = null;
                ObjectId profileViewId = ObjectId.Null;

                using (Transaction Tr = civilDB.TransactionManager.StartTransaction())
                {
                    PromptEntityOptions peo = new PromptEntityOptions("\n Select a ProfileView : ");
                    peo.SetRejectMessage("\n Not a ProfileView");
                    peo.AddAllowedClass(typeof(ProfileView), true);
                    // The filter accepts ProfileView entities, including derived classes because
                    // of the true argument; Escape or any other non-OK status returns with Tr
                    // aborted.
                    entPrompt = ed.GetEntity(peo);
                    if (entPrompt.Status != PromptStatus.OK) { return; }
                    profileViewId = entPrompt.ObjectId;
                    
                    try {
                        profileView = entPrompt.ObjectId.GetObject(OpenMode.ForWrite) as ProfileView;
                    }
                    catch (CivilException ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }

                    ProfileViewPressurePart pfvPPart = null;
                    PressurePipe pPipe = null;
                    // Ids of the profile-view pressure parts drawn in this view's graph; each one
                    // leads to its model part through ModelPartId.
                    Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection pressureNetworkPartsInGraph = profileView.GetPressureNetworkPartsInGraph();

                    // This pressure-pipe pass runs only when the view shows pressure parts.
                    if (pressureNetworkPartsInGraph.Count != 0)
                    {
                       // Keys are stations and values are invert elevations. Writing through the
                       // indexer overwrites a duplicate station, so where one pipe ends at the
                       // station the next one starts, the later pipe's value is kept.
                       Dictionary<double, double> plDictionary = new Dictionary<double, double>();
                        
                        for (int i =0;i< pressureNetworkPartsInGraph.Count; i++)
                        {
                            try
                            {
                                pfvPPart = Tr.GetObject(pressureNetworkPartsInGraph[i], OpenMode.ForWrite) as ProfileViewPressurePart;
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            try
                            {
                                // The as cast leaves pPipe null for model parts that are not
                                // pressure pipes, and the test below skips those parts.
                                pPipe = Tr.GetObject(pfvPPart.ModelPartId, OpenMode.ForRead) as PressurePipe;
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            if (pPipe != null)
                            {
                                try
                                {
                                    EnableProfile = true;

                                    try
                                    {
                                        // Invert is the stored elevation minus half the inner
                                        // diameter: a pipe starting at station 20 with
                                        // StartElevation 10.00 and InnerDiameter 0.30 stores 20 →
                                        // 9.85.
                                        plDictionary[pPipe.StartStation] = pPipe.StartElevation-(pPipe.InnerDiameter/2);
                                        plDictionary[pPipe.EndStation] = pPipe.EndElevation - (pPipe.InnerDiameter / 2);
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                }
                                catch (CivilException ex)
                                {
                                    if(ex.Message.Contains("Retrieve attribute failed"))
                                    {
                                        System.Windows.Forms.MessageBox.Show("ReferenceAlignmentName Not Found!");
                                        EnableProfile = false;
                                        break;
                                    }
                                }
                            }
                        }

                        Dictionary<double, double> sortedPlDictionary = new Dictionary<double, double>();

                        if (plDictionary.Count > 0)
                        {
                            // Entries are copied in descending station order, so stations 0, 50,
                            // 100 come out as 100, 50, 0.
                            foreach (KeyValuePair<double, double> pr in plDictionary.OrderByDescending((x) => { return x.Key; }))
                            {
                                sortedPlDictionary.Add(pr.Key, pr.Value);
                            }

                            // The first profile style and the first profile label set style in the
                            // drawing are used; indexing [0] needs each collection to hold at
                            // least one entry.
                            ObjectId profileStyle = civDoc.Styles.ProfileStyles[0], labelStyle = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
                            ObjectId profileId = ObjectId.Null;

                            ObjectIdCollection alProfiles = null;
                            Profile surfaceProf = null;

                            try
                            {
                                try
                                {
                                   // Profiles are searched on the alignment that the picked view
                                   // is based on.
                                   alProfiles = (Tr.GetObject(profileView.AlignmentId, OpenMode.ForWrite) as Alignment).GetProfileIds();
                                }
                                catch (CivilException ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                }
                                // Every profile is checked; if several are named "Invert Level
                                // Profile", the last one in GetProfileIds order is used.
                                foreach (ObjectId eachTempProf in alProfiles)
                                {
                                    try
                                    {
                                        surfaceProf = Tr.GetObject(eachTempProf, OpenMode.ForWrite) as Profile;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                    if (surfaceProf.Name == "Invert Level Profile")
                                    {
                                        profileId = eachTempProf;
                                    }
                                }

                                if (profileId == ObjectId.Null)
                                {
                                    // With no match, an empty layout profile of that name is
                                    // created on the view's alignment and on the layer of the
                                    // profile view.
                                    profileId = Profile.CreateByLayout("Invert Level Profile", profileView.AlignmentId, profileView.LayerId, profileStyle, labelStyle);
                                }
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            Profile eachProf=null;
                            try
                            {
                                eachProf = Tr.GetObject(profileId, OpenMode.ForWrite) as Profile;
                                // The profile is also kept in newProf, where the band step reads
                                // it as the second profile.
                                newProf = eachProf;
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            // Points are added only to a profile that has no PVIs yet; a profile
                            // that already has PVIs is left as it is here, and UpdateProfile is
                            // the command that moves its PVIs.
                            if (eachProf.PVIs.Count == 0)
                            {
                                // Walking indices from last to first adds the PVIs from the lowest
                                // station up: with entries 100, 50, 0, the calls add station 0,
                                // then 50, then 100.
                                for (int i = sortedPlDictionary.Count-1; i >=0; i--)
                                {
                                    eachProf.PVIs.AddPVI(sortedPlDictionary.ElementAt(i).Key, sortedPlDictionary.ElementAt(i).Value);
                                }
                            }

                        }

                    }

                    // Opened while Tr is still active, so trs is nested in Tr; its commit takes
                    // effect only when Tr itself commits.
                    using (Transaction trs = civilDB.TransactionManager.StartTransaction())
                    {
                        try {
                            // The view is reopened under trs, and the static field now holds that
                            // object.
                            profileView = trs.GetObject(profileView.Id, OpenMode.ForWrite) as ProfileView;
                        }
                        catch (CivilException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        ObjectIdCollection pipeList = new ObjectIdCollection();
                        
                        // Pipe networks come from the whole drawing; the
                        // GetProfileViewsDisplayingMe test below keeps only pipes shown in the
                        // picked view.
                        ObjectIdCollection netids = civDoc.GetPipeNetworkIds();

                        if (netids.Count != 0)
                        {
                            Dictionary<double, double> plDictionary = new Dictionary<double, double>();

                            foreach (ObjectId netid in netids)
                            {
                                Network net = null;
                                try
                                {
                                    net = trs.GetObject(netid, OpenMode.ForRead) as Network;
                                }
                                catch (CivilException ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                }
                                foreach (ObjectId pipeid in net.GetPipeIds())
                                {
                                    pipeList.Add(pipeid);
                                }
                            }

                            for (int i =0;i< pipeList.Count; i++)
                            {
                                Pipe p = null;

                                try
                                {
                                    p = trs.GetObject(pipeList[i], OpenMode.ForRead) as Pipe;
                                }
                                catch (CivilException ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                }

                                // profileViewId still holds the view picked at the start, and a
                                // pipe is used only if that view is among the views that display
                                // it.
                                if (p.GetProfileViewsDisplayingMe().Contains(profileViewId))
                                {
                                    if (p != null)
                                    {
                                      try
                                        {
                                            EnableProfile = true;
                                            // Gravity pipes use the Z of their start and end
                                            // points minus half of InnerDiameterOrWidth;
                                            // StartPoint.Z 8.40 with a width of 0.60 stores 8.10
                                            // at StartStation.
                                            plDictionary[p.StartStation] = p.StartPoint.Z-(p.InnerDiameterOrWidth/2);
                                            plDictionary[p.EndStation] = p.EndPoint.Z - (p.InnerDiameterOrWidth / 2);
                                        }
                                        catch (CivilException ex)
                                        {
                                            // A failure while reading stations ends the pipe loop
                                            // and clears EnableProfile, so no band is added and Tr
                                            // is left uncommitted. The message text separates a
                                            // missing reference alignment from other station
                                            // failures; any other exception type gets the generic
                                            // message.
                                            if(ex.Message.Contains("Retrieve attribute failed"))
                                            {
                                                System.Windows.Forms.MessageBox.Show("ReferenceAlignmentName Not Found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                EnableProfile = false;
                                                break;
                                            }
                                            else
                                            {
                                                System.Windows.Forms.MessageBox.Show("Stations Data not found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                EnableProfile = false;
                                            }
                                            break;
                                        }
                                        catch
                                        {
                                            System.Windows.Forms.MessageBox.Show("Stations Data not found!","SOLTENIX Utility",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);
                                            EnableProfile = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Sorted in descending station order, as in the pressure pass, so the
                            // reverse loop below adds PVIs from the lowest station up.
                            Dictionary<double, double> sortedPlDictionary = new Dictionary<double, double>();

                            foreach (KeyValuePair<double, double> pr in plDictionary.OrderByDescending((x) => { return x.Key; }))
                            {
                                sortedPlDictionary.Add(pr.Key, pr.Value);
                            }

                            // Here a failure to read either style is caught, and the id stays
                            // ObjectId.Null.
                            ObjectId profileStyle = ObjectId.Null, labelStyle = ObjectId.Null;
                            try
                            {
                                profileStyle = civDoc.Styles.ProfileStyles[0];
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            try
                            {
                                labelStyle = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            ObjectId profileId = ObjectId.Null;

                            Alignment al =null;
                            Profile surfaceProf=null;
                            try
                            {
                                try
                                {
                                    al = trs.GetObject(profileView.AlignmentId, OpenMode.ForWrite) as Alignment;
                                }
                                catch (CivilException ex)
                                {
                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                }

                                // Same name search as in the pressure pass; because trs is nested
                                // in Tr, a profile created there is visible here and found by
                                // name.
                                ObjectIdCollection alProfiles = al.GetProfileIds();

                                foreach (ObjectId eachTempProf in alProfiles)
                                {
                                    try
                                    {
                                        surfaceProf = trs.GetObject(eachTempProf, OpenMode.ForWrite) as Profile;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                    if (surfaceProf.Name == "Invert Level Profile")
                                    {
                                        profileId = eachTempProf;
                                    }
                                }

                                if (profileId == ObjectId.Null)
                                {
                                    profileId = Profile.CreateByLayout("Invert Level Profile", profileView.AlignmentId, profileView.LayerId, profileStyle, labelStyle);
                                }
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            Profile prof=null;
                            try
                            {
                                prof = trs.GetObject(profileId, OpenMode.ForWrite) as Profile;
                                newProf = prof;
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            // If the pressure pass already filled this profile, its PVI count is
                            // no longer zero and this pass adds nothing; gravity points are added
                            // only to an empty profile.
                            if (prof.PVIs.Count == 0)
                            {
                                for (int i = sortedPlDictionary.Count- 1; i >=0; i--)
                                {
                                    try
                                    {
                                        prof.PVIs.AddPVI(sortedPlDictionary.ElementAt(i).Key, sortedPlDictionary.ElementAt(i).Value);
                                        newProf = prof;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                }
                            }
                        }
                        // Commits trs into Tr; the profile changes become permanent only if Tr is
                        // committed after the band step.
                        trs.Commit();
                    }

                    ObjectId bandStyleId = ObjectId.Null;
                    // The band step runs only when at least one pipe was read and no later failure
                    // cleared the flag.
                    if (EnableProfile)
                    {
                        using (Transaction Tr2 = civilDB.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // The view's bottom bands are taken as a collection; changes to it
                                // reach the view only through SetBottomBandItems below.
                                ProfileViewBandItemCollection bottomBandItems = profileView.Bands.GetBottomBandItems();

                                BandStyleCollection profileViewBandStyles = civDoc.Styles.BandStyles.ProfileViewProfileDataBandStyles;
                                ObjectId eachBandStyleId=ObjectId.Null;

                                // Looks for the style named "Depth To Invert" that createBand
                                // made; without it no band is added, but Tr is still committed and
                                // the invert profile is kept.
                                for (int k = 0; k < profileViewBandStyles.Count; k++)
                                {
                                    BandStyle eachBandStyle = null;
                                    try
                                    {
                                        eachBandStyleId = profileViewBandStyles[k];
                                        eachBandStyle = eachBandStyleId.GetObject(OpenMode.ForRead) as BandStyle;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                    if (eachBandStyle.Name == "Depth To Invert")
                                    {
                                        if (newProf != null)
                                        {
                                            // The second pick selects the profile compared against
                                            // the invert profile. Cancelling returns from inside
                                            // both transactions without a commit, so the invert
                                            // profile work is rolled back too.
                                            PromptEntityOptions peo1 = new PromptEntityOptions("\n Select a Surface Profile : ");
                                            peo1.SetRejectMessage("\n Not a Surface Profile");
                                            peo1.AddAllowedClass(typeof(Profile), true);
                                            PromptEntityResult entPrompt1 = ed.GetEntity(peo1);
                                            if (entPrompt1.Status != PromptStatus.OK) { return; }

                                            // From here on, profileViewId holds the id of the
                                            // picked profile, not the view.
                                            profileViewId = entPrompt1.ObjectId;
                                            bandStyleId = eachBandStyle.ObjectId;
                                            Profile prof = null;
                                            try
                                            {
                                                prof = Tr2.GetObject(profileViewId, OpenMode.ForRead) as Profile;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            double startingStation = prof.StartingStation;
                                            double endingStation = prof.EndingStation;

                                            bottomBandItems.Add(bandStyleId);
                                            // Last() is the item just added. Gap 0 places it
                                            // against the previous band, and labels fall every 100
                                            // (major) and every 10 (minor) station units. Profile1
                                            // is the picked profile and Profile2 the invert
                                            // profile, the two elevations the label expression
                                            // subtracts.
                                            bottomBandItems.Last().Gap = 0;
                                            bottomBandItems.Last().ShowLabels = true;
                                            bottomBandItems.Last().MajorInterval = 100;
                                            bottomBandItems.Last().MinorInterval = 10;
                                            bottomBandItems.Last().Profile1Id = prof.ObjectId;
                                            bottomBandItems.Last().Profile2Id = newProf.ObjectId;

                                            // Writing the list back is what attaches the new band
                                            // to the view.
                                            profileView.Bands.SetBottomBandItems(bottomBandItems);
                                            // Only one band is added, even if several styles share
                                            // the name.
                                            break;
                                        }
                                    }
                                }


                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            // Tr2 is nested in Tr; the commit of Tr that follows makes the profile
                            // and the band permanent.
                            Tr2.Commit();

                        }
                        Tr.Commit();
                    }
                }
            }
            catch (CivilException ex)
            {
                // Only CivilException is caught here; exceptions of other types leave the command.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        //To Update profiles

        [CommandMethod("UpdateProfile")]
        public  void UpdateProfile()
        {
            // Runs as UpdateProfile. It recomputes invert points for a picked profile view, first
            // from pressure pipes in Tr1 and then from gravity pipes in trs, both nested in Tr.
            // The points are written into the existing PVIs of "Invert Level Profile" rather than
            // added as new ones. The display is regenerated after each pass, and the commit of Tr
            // at the end makes both passes permanent.
            try
            {
                CivilDocument civDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
                Document doc = AcApp.DocumentManager.MdiActiveDocument;
                Database civilDB = doc.Database;
                Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
                ProfileView currentView = null;
                PromptEntityResult entPrompt = null;
                ObjectId profileViewId = ObjectId.Null, profileId = ObjectId.Null;
                // When there is no active Civil document, only the message in the else branch is
                // written.
                if (civDoc != null)
                {
                    using (Transaction Tr = civilDB.TransactionManager.StartTransaction())
                    {
                       PromptEntityOptions peo = new PromptEntityOptions("\n Select a ProfileView : ");
                        peo.SetRejectMessage("\n Not a ProfileView");
                        peo.AddAllowedClass(typeof(ProfileView), true);
                        entPrompt = ed.GetEntity(peo);
                        if (entPrompt.Status != PromptStatus.OK) { return; }
                        profileViewId = entPrompt.ObjectId;

                        try{

                            profileView = entPrompt.ObjectId.GetObject(OpenMode.ForWrite) as ProfileView;
                        }
                        catch (CivilException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }


                        if (profileView != null)
                        {
                            try
                            {
                                // Tr1 is opened while Tr is active, so it is nested in Tr.
                                using (Transaction Tr1 = civilDB.TransactionManager.StartTransaction())
                                {
                                    try
                                    {
                                        currentView = Tr1.GetObject(profileView.Id, OpenMode.ForWrite) as ProfileView;
                                        profileView = currentView;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                    // When the view shows no pressure parts, Tr1 changes nothing
                                    // and ends without a commit.
                                    ObjectIdCollection pressureNetworkPartsInGraph = currentView.GetPressureNetworkPartsInGraph();

                                    if (pressureNetworkPartsInGraph.Count != 0)
                                    {
                                        Dictionary<double, double> plDictionary = new Dictionary<double, double>();

                                        for (int i = 0; i < pressureNetworkPartsInGraph.Count; i++)
                                        {
                                            ProfileViewPressurePart profileViewPart = null;
                                            try
                                            {
                                                profileViewPart = Tr1.GetObject(pressureNetworkPartsInGraph[i], OpenMode.ForRead) as ProfileViewPressurePart;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            PressurePipe pPipe = null;
                                            try
                                            {
                                                pPipe = Tr1.GetObject(profileViewPart.ModelPartId, OpenMode.ForRead) as PressurePipe;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }

                                            if (pPipe != null)
                                            {
                                                try
                                                {
                                                    // Same invert rule as in InsertDTIInvertBand. Here a
                                                    // failure shows a message and stops collecting, and
                                                    // the points already read are still written to the
                                                    // profile.
                                                    plDictionary[pPipe.StartStation] = pPipe.StartElevation - (pPipe.InnerDiameter / 2);
                                                    plDictionary[pPipe.EndStation] = pPipe.EndElevation - (pPipe.InnerDiameter / 2);
                                                }
                                                catch (CivilException ex)
                                                {
                                                    if (ex.Message.Contains("Retrieve attribute failed"))
                                                    {
                                                        System.Windows.Forms.MessageBox.Show("ReferenceAlignmentName Not Found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                        break;
                                                    }
                                                    System.Windows.Forms.MessageBox.Show("Stations Data not found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                    break;
                                                }
                                                catch
                                                {
                                                    System.Windows.Forms.MessageBox.Show("Stations Data not found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                    break;
                                                }
                                            }
                                        }

                                        Dictionary<double, double> sortedPlDictionary = new Dictionary<double, double>();
                                        foreach (KeyValuePair<double, double> pr in plDictionary.OrderByDescending((x) => { return x.Key; }))
                                        {
                                            sortedPlDictionary.Add(pr.Key, pr.Value);
                                        }

                                        try
                                        {
                                            Alignment al = null;
                                            ObjectId profileStyle1 = ObjectId.Null, labelStyle1 = ObjectId.Null;

                                            try
                                            {
                                                al = Tr1.GetObject(profileView.AlignmentId, OpenMode.ForWrite) as Alignment;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            ObjectIdCollection alProfiles = al.GetProfileIds();
                                            try
                                            {
                                                profileStyle1 = civDoc.Styles.ProfileStyles[0];
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            try
                                            {
                                                labelStyle1 = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            Profile prof = null;

                                            foreach (ObjectId objId in alProfiles)
                                            {
                                                try
                                                {
                                                    prof = Tr1.GetObject(objId, OpenMode.ForWrite) as Profile;
                                                }
                                                catch (CivilException ex)
                                                {
                                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                                }

                                                if (prof.Name == "Invert Level Profile")
                                                {
                                                    profileId = objId;
                                                }
                                            }

                                            if (profileId == ObjectId.Null)
                                            {
                                                // If no invert profile exists, an empty one is
                                                // created; it has no PVIs, so the loop below changes
                                                // nothing, and this command never adds PVIs.
                                                profileId = Profile.CreateByLayout("Invert Level Profile", profileView.AlignmentId, profileView.LayerId, profileStyle1, labelStyle1);
                                            }
                                        }
                                        catch (CivilException ex)
                                        {
                                            System.Windows.Forms.MessageBox.Show(ex.Message);
                                        }

                                        try
                                        {
                                            // The command's invert profile is kept in the static
                                            // newProf.
                                            newProf = Tr1.GetObject(profileId, OpenMode.ForWrite) as Profile;
                                        }
                                        catch (CivilException ex)
                                        {
                                            System.Windows.Forms.MessageBox.Show(ex.Message);
                                        }

                                        ProfilePVICollection pvic = newProf.PVIs;

                                        // indvalue counts down from the number of points as the
                                        // PVIs are enumerated. With sorted entries 100, 50, 0 and
                                        // three PVIs, the first PVI gets station 0, the second 50
                                        // and the third 100.
                                        int indvalue = sortedPlDictionary.Count;

                                        foreach (ProfilePVI prl in pvic)
                                        {
                                            indvalue--;

                                            // The while with break acts as a single if. With more
                                            // PVIs than points the extra PVIs keep their old
                                            // position; with fewer PVIs than points, the
                                            // highest-station points are not applied.
                                            while (indvalue >= 0)
                                            {
                                                prl.Station = sortedPlDictionary.ElementAt(indvalue).Key;
                                                prl.Elevation = sortedPlDictionary.ElementAt(indvalue).Value;

                                                break;
                                            }
                                        }
                                        // The commit sits inside the pressure branch, so Tr1 is
                                        // committed only when pressure parts were found.
                                        Tr1.Commit();
                                    }
                                }
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            // Regenerates the display so the moved PVIs show before the gravity
                            // pass starts.
                            ed.Regen();
                            try
                            {
                                using (Transaction trs = civilDB.TransactionManager.StartTransaction())
                                {
                                    try{
                                        profileView = trs.GetObject(profileView.Id, OpenMode.ForWrite) as ProfileView;
                                    }
                                    catch (CivilException ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message);
                                    }
                                    ObjectIdCollection netids = civDoc.GetPipeNetworkIds();
                                    // A false value stops both the pipe loop and, through the
                                    // check after it, the network loop.
                                    bool stationsFound = true;

                                    if (netids.Count != 0)
                                    {
                                        Dictionary<double, double> plDictionary = new Dictionary<double, double>();

                                        for (int i = 0; i < netids.Count; i++)
                                        {
                                            Network net = null;
                                            try
                                            {
                                                net = trs.GetObject(netids[i], OpenMode.ForRead) as Network;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }

                                            ObjectIdCollection pipeIds = net.GetPipeIds();
                                            Pipe p = null;

                                            for (int j = 0; j < pipeIds.Count; j++)
                                            {
                                                p = trs.GetObject(pipeIds[j], OpenMode.ForRead) as Pipe;

                                                // Only pipes displayed in the view picked at the
                                                // start contribute points.
                                                if (p.GetProfileViewsDisplayingMe().Contains(profileViewId))
                                                {
                                                    try
                                                    {
                                                        // Gravity inverts use point Z minus half of
                                                        // InnerDiameterOrWidth, as in InsertDTIInvertBand.
                                                        plDictionary[p.StartStation] = p.StartPoint.Z - (p.InnerDiameterOrWidth / 2);
                                                        plDictionary[p.EndStation] = p.EndPoint.Z - (p.InnerDiameterOrWidth / 2);
                                                    }
                                                    catch (CivilException ex)
                                                    {
                                                        if (ex.Message.Contains("Retrieve attribute failed"))
                                                        {
                                                            System.Windows.Forms.MessageBox.Show("ReferenceAlignmentName Not Found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                            stationsFound = false;
                                                            break;
                                                        }
                                                        System.Windows.Forms.MessageBox.Show("Stations Data not found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                        stationsFound = false;
                                                        break;
                                                    }
                                                    catch
                                                    {
                                                        System.Windows.Forms.MessageBox.Show("Stations Data not found!", "SOLTENIX Utility", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                                        stationsFound = false;
                                                        break;
                                                    }
                                                }
                                            }

                                            // After a station failure no further network is read;
                                            // points collected before it are still applied below.
                                            if (!stationsFound) break;
                                        }

                                        Dictionary<double, double> sortedPlDictionary = new Dictionary<double, double>();
                                        foreach (KeyValuePair<double, double> pr in plDictionary.OrderByDescending((x) => { return x.Key; }))
                                        {
                                            sortedPlDictionary.Add(pr.Key, pr.Value);
                                        }

                                        Alignment al = null;
                                        ObjectId profileStyle2 = ObjectId.Null, labelStyle2 = ObjectId.Null;
                                        try
                                        {
                                            try
                                            {
                                                al = trs.GetObject(profileView.AlignmentId, OpenMode.ForWrite) as Alignment;
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            ObjectIdCollection alProfiles = al.GetProfileIds();
                                            try
                                            {
                                                profileStyle2 = civDoc.Styles.ProfileStyles[0];
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            try
                                            {
                                                labelStyle2 = civDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
                                            }
                                            catch (CivilException ex)
                                            {
                                                System.Windows.Forms.MessageBox.Show(ex.Message);
                                            }
                                            Profile prof = null;

                                            foreach (ObjectId objId in alProfiles)
                                            {
                                                try
                                                {
                                                    prof = trs.GetObject(objId, OpenMode.ForWrite) as Profile;
                                                }
                                                catch (CivilException ex)
                                                {
                                                    System.Windows.Forms.MessageBox.Show(ex.Message);
                                                }
                                                if (prof.Name == "Invert Level Profile")
                                                {
                                                    profileId = objId;
                                                }
                                            }

                                            // profileId still holds any id set in the pressure
                                            // pass, so a profile is created here only if neither
                                            // pass found one by name.
                                            if (profileId == ObjectId.Null)
                                            {
                                                profileId = Profile.CreateByLayout("Invert Level Profile", profileView.AlignmentId, profileView.LayerId, profileStyle2, labelStyle2);
                                            }
                                        }
                                        catch (CivilException ex)
                                        {
                                            System.Windows.Forms.MessageBox.Show(ex.Message);
                                        }

                                        try
                                        {
                                            newProf = trs.GetObject(profileId, OpenMode.ForWrite) as Profile;
                                        }
                                        catch (CivilException ex)
                                        {
                                            System.Windows.Forms.MessageBox.Show(ex.Message);
                                        }

                                        // The gravity points overwrite the same PVIs the pressure
                                        // pass set. When the view shows both kinds of pipe, the
                                        // gravity values are kept for as many PVIs as there are
                                        // gravity points.
                                        ProfilePVICollection pvic = newProf.PVIs;

                                        int indvalue = sortedPlDictionary.Count;

                                        foreach (ProfilePVI prl in pvic)
                                        {
                                            indvalue--;

                                            while (indvalue >= 0)
                                            {
                                                prl.Station = sortedPlDictionary.ElementAt(indvalue).Key;
                                                prl.Elevation = sortedPlDictionary.ElementAt(indvalue).Value;

                                                break;
                                            }
                                        }
                                    }
                                    // trs is committed even when the drawing has no pipe networks;
                                    // with nothing changed, this only ends the nested transaction.
                                    trs.Commit();
                                }
                            }
                            catch (CivilException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }

                            // Second regeneration, so the gravity-pass changes show.
                            ed.Regen();
                        }
                        else
                        {
                            // Reached when the picked object did not open as a ProfileView.
                            ed.WriteMessage("Drawing does not contains Network");
                        }

                        // Committing Tr makes the committed changes of the nested Tr1 and trs
                        // permanent.
                        Tr.Commit();
                    }
                }
                else
                {
                    ed.WriteMessage("Document is empty.");
                }
            }
            catch(CivilException ex)
            {
                // Only CivilException is caught; exceptions of other types leave the command.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }

       
    }
}
