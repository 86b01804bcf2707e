/*
 * Keeps an ordered list of SMU channel assignments, mirrors each list change into a surrogate, and
 * pushes the list order onto a multi-channel port when the setting is applied. Insert, RemoveAt
 * and Move change the list under the sync lock and then call the matching surrogate Act method at
 * the same position. Read rebuilds the list from a collection reader, and Write sends each
 * assignment out in list order. Apply sets the port down, refills it with the channel units in
 * list order, sets it up inside a cuio queue, and then asks the surrogate to align to that order.
 * Applied is true only when the port sequence matches the list unit by unit and the surrogate
 * reports itself aligned.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
public class SmuChannelConfiguration : InstrumentalSetting,
                                       ISmuChannelConfiguration
{
    /// <summary>
    /// With only a context, list changes are forwarded to a NullSmuChannelConfigurationSurrogate.
    /// </summary>
    public SmuChannelConfiguration (ISetupContext context)
        : this (context,
                new NullSmuChannelConfigurationSurrogate ())    {
    }


    public SmuChannelConfiguration (ISetupContext              context,
                                    ISmuChannelConfigurationSurrogate surrogate)
        : base (context)
    {
      this.surrogate = Typesafe.ThrowForNull (surrogate);
      this.channels = new List <SmuChannelAssignment> ();
      this.port = new MultiChannelPortSetup (context);
    }


    public bool Applied    {
      get    {
          return IsApplied ();
      }
    }

    public int Count
    {
      get
      {
        // The indexers, Count, Insert, RemoveAt and Move take the shared lock. Read, Write, Applied,
        // AlignOutputOrder and the port methods do not take this lock.
        lock (sync)
        {
          return (channels.Count);
        }
      }
    }


    #region ISmuChannelConfiguration Members

    ISmuChannelAssignment ISmuChannelConfiguration.this[int index]
    {
      get
      {
        lock (sync)
        {
          return (channels[index]);
        }
      }
    }

    public SmuChannelAssignment this[int index]
    {
      get
      {
        lock (sync)
        {
          return (channels[index]);
        }
      }
    }

    IDescriptorSet ISmuChannelConfiguration.EnumerateAssignableUnits()
    {
      lock (sync)
      {
        return (this.GetAssignableSmus());
      }
    }

    ISmuChannelAssignment ISmuChannelConfiguration.Insert (
                                        int  index,
                                        IDescriptor unit)     {
        lock (sync)    {
        // The output function depends only on whether the list is empty, not on index. If two
        // units are inserted, the first gets VForceIMeasure and the second gets VMeasureIForce,
        // even when the second goes in at index 0.
        SmuChannelAssignment newAssignment = new SmuChannelAssignment (
            base.Context,
            new SmuChannelAssignmentSurrogate (surrogate, this.channels),
            ResolveSmu (Typesafe.ThrowForNull (unit)),
                    channels.Count == 0 ?
                        SmuOutputFunction.VForceIMeasure :
                        SmuOutputFunction.VMeasureIForce);
            // Names are settled before the assignment joins the list, so it is compared only
            // against the existing channels and never against itself.
            this.SecureDataNameUniqueness (newAssignment);
            channels.Insert (index, newAssignment);
            // The surrogate is told after the list has changed and gets the same index, so its
            // view follows the list position for position.
            surrogate.ActForInsertion (index, newAssignment);
            return (newAssignment);
        }
    }

    void ISmuChannelConfiguration.RemoveAt (int index)
    {
      lock (sync)
      {
        SmuChannelAssignment target = channels [index];
        channels.RemoveAt (index);
        surrogate.ActForRemoval (target);
        // The removed assignment is detached from its surrogate only after ActForRemoval has seen
        // it.
        target.NullifySurrogate ();
      }
    }

    void ISmuChannelConfiguration.Move (int from, int to)
    {
      lock (sync)
      {
        // Both indexes must be valid in the current list, and to is the position after removal.
        // With three channels, Move(0, 2) sends the first channel to the end.
        if (from < 0 || from >= channels.Count || to < 0 || to >= channels.Count)
          throw (new ArgumentOutOfRangeException ());

        SmuChannelAssignment target = channels [from];
        channels.RemoveAt (from);
        channels.Insert (to, target);

        surrogate.ActForMovement (from, to);
      }
    }

    public void AlignOutputOrder ()    {
      SurrogateOutputOrderAlignment ();
    }

    public void SetDown ()
    {
      SetDownPort ();
    }

    #endregion

    #region IXferable Members
    
    /// <summary>
    /// Read neither takes the lock nor clears the list. Items are read from last to first and each
    /// is inserted at 0, so they end up in source order ahead of any channels already present. Data
    /// names are not checked for uniqueness here.
    /// </summary>
    public void Read (XferArgs <ISetReader,
                      IvTracerSettingXferEntry.ChannelConfigurationEntry> xfer)    {
        ICollectionReader list = null;
        xfer.IO.Get (xfer.Entry.ToString (),
                                    out list);
        int  index = list.ItemCount;
        while (--index >= 0)    {
            ISetReader assignment = null;
            list.Get (index,
                                    out assignment);
            SmuChannelAssignment newAssignment
                = new SmuChannelAssignment (
                    base.Context,
                    new SmuChannelAssignmentSurrogate (surrogate, this.channels));
                newAssignment.Read (
                    Xfer.Argue (
                        assignment,
                        xfer.Entry.Assignment));
                channels.Insert (0, newAssignment);
                surrogate.ActForInsertion (0, newAssignment);
        }
    }

    public void Write (XferArgs <ISetWriter,
                      IvTracerSettingXferEntry.ChannelConfigurationEntry> xfer)    {
        ICollectionWriter list = null;
        xfer.IO.Get (xfer.Entry.ToString (),
                                    out list);
        for (int index = 0, count = channels.Count;
                  index < count; index++)    {
            ISetWriter assignment = null;
            // A writer is fetched by the Assignment entry name once for each channel, in list
            // order.
            list.Get (xfer.Entry.Assignment.ToString (),
                                    out assignment);
            channels [index].Write (
                Xfer.Argue (
                    assignment,
                    xfer.Entry.Assignment));
        }
    }
    #endregion

    #region InstrumentalSetting Members
    
    protected override void ApplySetting ()    {
        Apply ();
    }

    /// <summary>
    /// Adds no commands, because this setting acts through Apply instead.
    /// </summary>
    protected override void CollectSetting (
        List<ICommandCache>  commands)
    {
    }

    #endregion

    #region Misc methods

    /// <summary>
    /// Returns the context's SMU descriptors that no channel uses yet.
    /// </summary>
    private DescriptorSet GetAssignableSmus ()
    {
      IDescriptor [] units = base.SmuDscrsInCtxt.ToArray ();
      // Exclude SMUs that already have assignments
      for (int index = 0; index < channels.Count; index++)
      {
        // IndexOf blanks only the first matching slot. With units [A, B, C] and one channel on B,
        // the result is {A, C}.
        int           clash = Array.IndexOf (units, channels [index].Unit);
        if (clash >= 0)
          units [clash] = null;
      }
      // Construct the set of SMU resource descriptors that are available
      // for assignment, which is now exactly the SMU descriptors of the
      // context that were not set to null in units above.
      DescriptorSet avail = new DescriptorSet ();
      for (int index = 0; index < units.Length; index++)
        if (units [index] != null)    {
            avail.Add (units [index]);
        }
        
      return (avail);
    }

    /// <summary>
    /// Tries three stages in turn: the assignment's current names, then its reset names, then the
    /// pairs V1/I1 up to V(n+1)/I(n+1), where n is the channel count. If every pair conflicts, x
    /// keeps the last pair tried.
    /// </summary>
    private void SecureDataNameUniqueness (SmuChannelAssignment x)    {
        if (this.DataNameConflicts (x) == false)    {
            return;
        }
        if (this.DataNameConflicts (x.ResetDataNames ()) == false)    {
            return;
        }
        // None of the default assignment can work                         
        // Sequentially search for a pair of default names that do not interfere
        // with any of existing channel assignments
        for (int index = 1, count = channels.Count + 1;
                index <= count; index++) {
            // rename x
            x.VName = "V"    + index.ToString ();
            x.IName = "I"    + index.ToString ();
            if (this.DataNameConflicts (x) == false)
                return;
        }
    }

    /// <summary>
    /// Reports a clash if x conflicts with any existing channel, as judged by
    /// SmuChannelAssignment.DataNameConflicts.
    /// </summary>
    private bool DataNameConflicts (SmuChannelAssignment x)    {
        for (int index = 0; index < channels.Count; index++) {
            if (x.DataNameConflicts (channels [index]) == true)    {
                return (true);
            }
        }
        return (false);
    }

    /// <summary>
    /// The surrogate receives the units in the current list order, which is the same order
    /// UpdatePort gives the port.
    /// </summary>
    private void SurrogateOutputOrderAlignment ()  {
      List <SmuDescriptor> ordered = new List <SmuDescriptor> ();
      for (int i = 0; i < channels.Count; i++)    {
        ordered.Add (channels [i].Unit);
      }
      surrogate.Align (ordered);
    }

    /// <summary>
    /// A length mismatch fails fast. After that the units must match position by position, and the
    /// surrogate's Aligned flag decides the result.
    /// </summary>
    private bool IsApplied ()    {
      if (port.Sequence.Count != channels.Count)
        return (false);

      for (int index = 0; index < channels.Count; index++)
        if (port.Sequence [index].ResDscr.Equals (channels [index].Unit) == false)
          return (false);

      return (surrogate.Aligned);
    }

    /// <summary>
    /// SetDownPort clears the port and rethrows for an InvalidResourceDescriptorException, which is
    /// ignored here, so refill, setup and alignment still run. Any other exception stops Apply.
    /// </summary>
    private void Apply ()    {
        try {
            SetDownPort ();
      	} catch (InvalidResourceDescriptorException)	{
      		// A function descriptor other than current is still referred.
            // This needs not be considered an error.
      	}
      	UpdatePort ();
      	SetUpPort ();
        SurrogateOutputOrderAlignment ();
    }

    /// <summary>
    /// An OfflineOperationException passes through with the port untouched. Any other failure
    /// empties the port before it is rethrown.
    /// </summary>
    private void SetDownPort ()    {
      try
      {
        port.SetDown ();
      }
      catch (OfflineOperationException)
      {
        throw;
      }
      catch
      {
        port.Clear ();
        throw;
      }
    }
    /// <summary>
    /// Rebuilds the port from scratch so that its sequence index matches the channel index that
    /// IsApplied compares.
    /// </summary>
    private void UpdatePort ()    {
      port.Clear ();
      for (int index = 0; index < channels.Count; index++)
        port.Add (channels [index].Unit);
    }
    
    /// <summary>
    /// Setup commands are queued between cuio.OpenQueue and FlushQueue. The finally block flushes
    /// the queue even when SetUp fails, and failures other than an offline one leave the port
    /// empty.
    /// </summary>
    private void  SetUpPort ()    {
       cuio.OpenQueue ();
       try    {
          port.SetUp ();
       }
        catch (OfflineOperationException) {
            throw;
        }
       catch    {
          port.Clear ();
          throw;
       }
       finally {
         cuio.FlushQueue ();
       }
    }    


    #endregion

    #region Private data members

    /// <summary>
    /// Receives every insertion, removal and move, and is asked to align to the unit order.
    /// </summary>
    private ISmuChannelConfigurationSurrogate   surrogate;

    /// <summary>
    /// Its order is the output order given to the port and the surrogate.
    /// </summary>
    private List <SmuChannelAssignment>         channels;

    private MultiChannelPortSetup               port;

    #endregion
}
}
