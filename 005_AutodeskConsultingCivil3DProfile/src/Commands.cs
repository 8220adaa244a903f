/*
 * Resets the elevation range of each selected Civil 3D profile view so that it fits what the view
 * shows. For each view it reads the vertical exaggeration from the view's style and walks the
 * graph overrides. The lowest point comes from structure sump elevations and from profiles sampled
 * along the stations they share with the view, while the highest point comes from those profiles
 * alone. When a range is found, the view switches to a user-specified range, padded below by the
 * entered gap and above by a fixed gap. Each view runs in its own transaction, which is committed
 * only when the view changes.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using ADB = Autodesk.AutoCAD.DatabaseServices;
using General = Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.Consulting.Civil3D.ProfileViewDatum
{
    /// <summary>
    /// Both lifecycle hooks are empty, so all the work happens when the command runs.
    /// </summary>
    public class Commands : IExtensionApplication
    {
      public void Initialize()
      {
        //do nothing
      }

      public void Terminate()
      {
        //do nothing
      }


      [CommandMethod("ProfileViewDatum")]
      public void CmdProfileViewDatum()
      {
        Autodesk.AutoCAD.ApplicationServices.Document doc = General.Application.DocumentManager.MdiActiveDocument;
        ADB.Database db = doc.Database;
        Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

        //Select View
        ADB.TypedValue[] tvs = new ADB.TypedValue[1] { new ADB.TypedValue((int)ADB.DxfCode.Start, "AECC_PROFILE_VIEW") };
        Autodesk.AutoCAD.EditorInput.SelectionFilter filter = new Autodesk.AutoCAD.EditorInput.SelectionFilter(tvs);
        // The DXF start-type filter lets only profile views be picked; if the user cancels, the
        // command does nothing.
        Autodesk.AutoCAD.EditorInput.PromptSelectionResult result = ed.GetSelection(filter);
        if (result.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
        {
          //Set ViewGap
          Autodesk.AutoCAD.EditorInput.PromptDistanceOptions pDistOpts;
          // Zero and negative gaps are rejected, so viewGap is always positive; pressing Enter
          // gives 10.
          pDistOpts = new Autodesk.AutoCAD.EditorInput.PromptDistanceOptions("\nDatum Gap: ") {
            AllowZero = false,
            AllowNegative = false,
            DefaultValue = 10
          };
          Autodesk.AutoCAD.EditorInput.PromptDoubleResult dblResult = ed.GetDistance(pDistOpts);
          if (dblResult.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
          {
            return;
          }
          double viewGap = dblResult.Value;
          // The top padding is fixed and cannot be changed at the prompt.
          double topGap = 2;

          foreach (Autodesk.AutoCAD.EditorInput.SelectedObject so in result.Value)
          {
            ADB.ObjectId viewId = so.ObjectId;
            // The transaction is disposed without a commit when a view is skipped, so that view
            // keeps its range.
            using (ADB.Transaction tr = db.TransactionManager.StartTransaction())
            {
              //Init Props
              Autodesk.Civil.DatabaseServices.ProfileView view = tr.GetObject(viewId, ADB.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileView;
              ADB.ObjectId viewStyleId = view.StyleId;
              Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle pvs = tr.GetObject(viewStyleId, ADB.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Styles.ProfileViewStyle;
              // Both gaps are divided by this exaggeration when they are applied to the range.
              double ve = pvs.GraphStyle.VerticalExaggeration;
              double vsStart = view.StationStart;
              double vsEnd = view.StationEnd;
              // These start values let the first sampled elevation replace both of them.
              double vDwnMin = double.MaxValue;
              double vUpMax = double.MinValue;

              foreach (Autodesk.Civil.DatabaseServices.ProfileOverride po in view.GraphOverrides)
              {
                // A failure on one override drops only that override, and the extremes already
                // found are kept.
                try
                {
                  // The runtime type name must match one of the cases exactly; any other type
                  // falls through to default.
                  string entityType = tr.GetObject(po.ProfileId, ADB.OpenMode.ForRead).GetType().ToString();
                  switch (entityType)
                  {
                    case "Autodesk.Civil.DatabaseServices.ProfileViewPart":
                      //Only look for structures
                      ADB.ObjectId strId = (tr.GetObject(po.ProfileId, ADB.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.ProfileViewPart).ModelPartId;
                      // Only structures add to the range; a part that is not a structure is
                      // ignored.
                      if (tr.GetObject(strId, ADB.OpenMode.ForRead).GetType().ToString() == "Autodesk.Civil.DatabaseServices.Structure")
                      {
                        Autodesk.Civil.DatabaseServices.Structure str = tr.GetObject(strId, ADB.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;
                        //The structure's sump elevation is the only thing we care about
                        if (str.SumpElevation < vDwnMin)
                        {
                          vDwnMin = str.SumpElevation;
                        }
                      }
                      break;
                    case "Autodesk.Civil.DatabaseServices.Profile":
                      //General profile - not a part
                      Autodesk.Civil.DatabaseServices.Profile pro = tr.GetObject(po.ProfileId, ADB.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile;

                      //First, make sure the profile overlaps with the PV
                      double proStart = pro.StartingStation;
                      double proEnd = pro.EndingStation;
                      double calcStart = vsStart;
                      double calcEnd = vsEnd;
                      // These checks clamp the sampling to the shared span. If the profile and
                      // view do not overlap, calcStart ends up past calcEnd and no samples are
                      // taken.
                      if (proStart >= vsStart)
                      {
                        calcStart = proStart;
                      }
                      if (proEnd <= vsEnd)
                      {
                        calcEnd = proEnd;
                      }

                      //Setup
                      double pInterval = 5; //5 unit chunks
                      double station = calcStart;

                      //Get the profile value
                      while (station >= calcStart && station <= calcEnd)
                      {
                        double elev = pro.ElevationAt(station);
                        if (elev < vDwnMin)
                        {
                          vDwnMin = elev;
                        }
                        if (elev > vUpMax)
                        {
                          vUpMax = elev;
                        }

                        // Sampling steps by 5 and lands exactly on the end. For the span 0 to 12,
                        // the stations are 0, 5, 10 and 12; after 12 the next step goes past
                        // calcEnd and the loop stops.
                        station = station < calcEnd && station + pInterval > calcEnd ? calcEnd : station + pInterval;
                      }
                      break;
                    default:
                      break;
                  }
                }
                catch
                {
                  //Ignore overrides that cannot be read
                }
              }
              //A view without a sampled profile keeps its range
              if (vUpMax < vDwnMin)
              {
                continue;
              }
              view.UpgradeOpen();
              view.ElevationRangeMode = Autodesk.Civil.DatabaseServices.ElevationRangeType.UserSpecified;
              // Example: with a low of 101.3, a gap of 10 and exaggeration 10, the minimum is
              // floor(100.3) = 100. With a high of 120.2, the maximum is ceil(120.4) = 121.
              view.ElevationMin = Math.Floor(vDwnMin - (viewGap / ve));
              view.ElevationMax = Math.Ceiling(vUpMax + (topGap / ve));
              tr.Commit();
            }
          }
        }
      }
    }
}
