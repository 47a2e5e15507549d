/*
 * Creates a buoy from an AddBuoyAction, checks the licence buoy limit, and stores the buoy in the
 * group. If the group has radios, it asks for the least-loaded operational transmitter, gives the
 * buoy its channel settings and adds it there. Each outcome is registered as cluster changes. Once
 * the limit check passes, the finally block hands the buoy to the UI callback whatever happens
 * afterwards.
 */
using System;
using System.Linq;
using System.Xml;
using Alvetro.Common.AlertCenter;
using Alvetro.Utils;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for adding a buoy to the <see cref="Group"/>'s list
    /// of buoys, and #IBuoy values to the correct Channel_Information.
    /// </summary>
    internal class AddBuoyHandler : IActionHandler
    {
        /// <summary>
        /// Gives the lambda below a concrete parameterless delegate type, so it can be wrapped with
        /// new and passed to Invoke.
        /// </summary>
        private delegate void UIMutationMethod();
        public Type GetSupportedActionType()
        {
            return typeof(AddBuoyAction);
        }

        /// <inheritdoc />
        public bool Handle(GroupAction groupAction, GroupUtility utility)
        {
            if (!(groupAction is AddBuoyAction action))
            {
                return false;
            }

            PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), 
                $"Starting to handle {action.GetType().Name} with id: {action.Id} and settings:" +
                $" {action.BuoySettings.BuoyName} & {action.BuoySettings.MMSI} on group: {action.GroupName}");

            // Produced before the try so the finally block can pass this same instance to the UI.
            IBuoy buoy = PerioFactory.BuoyFactory.Produce(action.GroupId, action.BuoySettings, utility.PerioManager);
            // Stays false until the limit check passes. It gates the UI add in finally, so a
            // rejected buoy never reaches the UI.
            bool buoyDetailsLogged = false;

            try
            {
                var totalNumOfBuoys = utility.PerioManager.GetAllBuoys();
                if (Utility.BuoyLimitReached(totalNumOfBuoys, out PerioLicense perioLicense))
                {
                    PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Buoy limit reached");
                    // When MF_InvokeRequired is true, the whole Handle call is re-run through
                    // GlobalSingleton.MF.Invoke. That re-run produces a fresh buoy, repeats the
                    // limit check and, where no invoke is needed, shows the message box. This call
                    // still returns false.
                    if (GlobalSingleton.MF_InvokeRequired)
                    {
                        GlobalSingleton.MF.Invoke(new UIMutationMethod(()=>
                        {
                            // try again and log
                            Handle(action, utility);
                        }));
                    }
                    else
                    {
                        // Reached when no invoke is required. The message box reports the licence
                        // type, the current buoy total and the number of buoys allowed.
                        var licenseType = perioLicense.Type;
                        var buoyLimit = perioLicense.BuoysAllowed;
                        EUtil.ShowMessageBox("Cannot add buoy as the buoy limit allowed by your licence has been exceeded.\n\n" +
                            $"Licence type:             {licenseType}\n" +
                            $"Buoys in Perio:           {totalNumOfBuoys}\n" +
                            $"Buoys allowed by licence: {buoyLimit}\n\n",
                            "Buoy limit exceeded", icon: MessageIcon.Error);
                    }

                    // The finally block still runs, but with buoyDetailsLogged false it adds
                    // nothing to the UI.
                    return false;
                }

                // From here on, the buoy is added to the UI even if a later step throws. A
                // duplicate id makes TryAdd below return false; that only skips the log, and
                // processing continues.
                buoyDetailsLogged = true;

                //#79168
                if(utility.Buoys.TryAdd(buoy.Id, buoy))
                    PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), $"Created buoy: {buoy.Settings.BuoyName}" +
                        $" with MMSI: {buoy.Settings.MMSI}" + " and added it to buoy list" );

                //Needs to be set before radio manipulation!
                buoy.ActiveGroupId = action.GroupId;

                // With no radios in the group, the buoy stays unassigned, and only the group and
                // the buoy are registered.
                if (!utility.Radios.Any())
                {
                    PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "No devices available to add buoy: " + buoy.Settings.BuoyName +
                        " with MMSI: " + buoy.Settings.MMSI + " to");
                    bool success = utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                    {
                        ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                        ClusterChangeObject.Produce_AddOrUpdate(buoy)
                    });
                    PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Group: " + utility.Owner.Settings.Name +
                        " and buoy: " + buoy.Settings.BuoyName + " " + (success ? "was registered successfully" : "failed to register properly"));
                }
                else
                {                
                    // A null result means radios exist but none is operational. The buoy is kept
                    // and registered without a transmitter.
                    ITx tx = utility.GetLeastLoadOperationalTxRadio();

                    if (tx == null)
                    {
                        PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Could not find any operational AIS device to add buoy: " + buoy.Settings.BuoyName +
                        " to. The buoy was created successfully, however, it was not added to any AIS device. A new attempt to add the" +
                        " buoy to an AIS device will happen shortly");
                        AlertAbout.Alert(AlertAbout.AlertType.Warning,
                                         action.GroupName + ": No operational AIS Device",
                                         action.GroupName +
                                         ": Could not find any operational AIS device to add the buoy to. The buoy was created " +
                                         "successfully, however, it was not added to any AIS device. A new attempt to add the" +
                                         " buoy to an AIS device will happen shortly");

                        bool success = utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                        {
                            ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                            ClusterChangeObject.Produce_AddOrUpdate(buoy)
                        });
                        PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Grop: " + utility.Owner.Settings.Name +
                            " and buoy: " + buoy.Settings.BuoyName + " " + (success ? "was registered successfully": "failed to register properly"));
                    }
                    else
                    {
                        // Channel settings are fetched for this buoy id and applied to its
                        // settings before the transmitter receives the buoy.
                        ChannelSettings channelSettings = utility.GetChannelSettings(buoy.Id);

                        buoy.Settings.UpdateChannelSettings(channelSettings);
                        PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Channel settings retrieved and updated on buoy: " + buoy.Settings.BuoyName);

                        ActionResult result = tx.AddBuoy(buoy);

                        switch (result)
                        {
                            // On success, the group, the transmitter and the buoy are registered
                            // together in one batch.
                            case ActionResult.Success:
                                PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Buoy: " + buoy.Settings.BuoyName +
                                    " was successfully added to device: " + tx.Name);
                                bool success = utility.RegisterChanges(new System.Collections.Generic.List<ClusterChangeObject>()
                                {
                                    ClusterChangeObject.Produce_AddOrUpdate(utility.Owner),
                                    ClusterChangeObject.Produce_AddOrUpdate((IRadio)tx), //contains both Radio and Buoy
                                    ClusterChangeObject.Produce_AddOrUpdate(buoy)
                                });
                                PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Group: " + utility.Owner.Settings.Name + ", device: " + tx.Name +
                                    ", and buoy: " + buoy.Settings.BuoyName + " " + (success ? "was registered successfully" : "failed to register properly"));
                                break;
                            // On an error answer or no response, the allocation is released. Any
                            // other result keeps it and registers nothing.
                            case ActionResult.Error:
                            case ActionResult.Timeout:
                                utility.FreeChannelSettings(buoy.Id);
                                break;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // An XmlException returns false, yet finally still adds the buoy to the UI if the
                // limit check had passed. Any other exception is caught below, and the method then
                // returns true.
                return false;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (buoyDetailsLogged)
                {
                    PerioLogger.Log(nameof(AddBuoyHandler) + "-" + nameof(Handle), "Adding buoy: " + buoy.Settings.BuoyName + " to UI");
                    // The UI callback receives the buoy whether or not it reached a transmitter.
                    action.AddBuoyUI(action.GroupId, buoy);
                }
            }

            // True also covers the cases where the buoy was stored but not placed on a
            // transmitter.
            return true;
        }        
    }
}
