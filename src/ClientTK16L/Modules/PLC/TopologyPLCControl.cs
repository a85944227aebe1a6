/*
 * Shows the PLC network topology of a concentrator device as a tree, and shows the selected meter
 * in a property grid. ShowData places one shared control instance into an owner control. Init then
 * binds it to a TopologyPLCParams and its controller and redraws any topology already stored
 * there. Pressing read connects if needed, registers OnReadTopology as the controller callback and
 * sends an asynchronous request. The callback, moved to the UI thread, picks the meter list
 * belonging to this device, stores it and rebuilds the tree. Complete must run once per request,
 * either at once on failure or from the callback, to re-enable the button and release the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.M225;
using ClientTK16L.PropertyGrid;
using Quarerio.Energy.PLC.DM;

namespace ClientTK16L.Modules.PLC
{
    [ExcludeObfuscation]
    public partial class TopologyPLCControl : UserControl
    {
        /// <summary>
        /// Every ShowData call uses this one instance, so switching to another params object reuses
        /// the same tree and grid instead of building a new control.
        /// </summary>
        private static TopologyPLCControl _topologyPLCControl = new TopologyPLCControl();

        /// <summary>
        /// Signature matching OnReadTopology, used to call it again on the UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void OnReadTopologyHandler(TMy_Exception exc, ErrorCode errorCode, DateTime? dateRead, List<PlcTreeM225> nodeList);

        /// <summary>
        /// Index into imageTree used for every node, concentrators included.
        /// </summary>
        private const int _indexImageMeter = 1;

        private SearchForm _searchForm;
        private ControllerBase _controller;
        private IUpdateParams _updateParams;
        /// <summary>
        /// Init replaces this with the caller's object; the initial empty instance only serves
        /// until then.
        /// </summary>
        private TopologyPLCParams _topologyPLCParams = new TopologyPLCParams();
        /// <summary>
        /// Reused for each selected meter and set to null when no meter is selected; see
        /// ParamsToEdit.
        /// </summary>
        private EditTopologyPLCParams _editPLCParams = new EditTopologyPLCParams();

        public TopologyPLCControl()
        {
            InitializeComponent();
            // The search form is bound to the tree once, for the whole life of the shared control.
            _searchForm = new SearchForm(tvTopology);
        }

        /// <summary>
        /// Does nothing when either the owner or the params is null. It removes whatever the owner
        /// held before adding the shared control, so the control is moved rather than duplicated.
        /// </summary>
        public static void ShowData(Control ownerControl, ref TopologyPLCParams topologyPLCParams, IUpdateParams updateParams)
        {
            if ((ownerControl == null) || (topologyPLCParams == null))
                return;
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_topologyPLCControl);
            _topologyPLCControl.Dock = DockStyle.Fill;
            _topologyPLCControl.Init(ref topologyPLCParams, updateParams);

        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            // Becomes true only after the request was sent. Until then the finally block calls
            // Complete itself, which covers every early return and exception.
            bool performCompleteRequired = false;
            try
            {
                Common.Log(String.Format("Чтение топологии сети PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExportHtml, false);

                // True only when the sender is the export button.
                _topologyPLCParams.SaveToHtml = sender.Equals(btnExportHtml);

                // A failed connect returns here, and Complete still runs from finally.
                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                // The callback is registered before the request is sent, so a fast reply still
                // finds it; Complete clears it again.
                _controller.OnReadTopologyPLCHnd = OnReadTopology;

                if (!_controller.ClientPLC.ReadTopology())
                {
                    Common.LogError(@"Ошибка чтения топологии сети PLC");
                    return;
                }
                tmTimeout.Enabled = false;
                // Restarted with one second more than the controller's answer timeout, e.g.
                // AnswerTimeout 5000 gives 6000 ms; OnReadTopology stops it.
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                performCompleteRequired = true;
            }
            catch (Exception ex)
            {
                Common.ShowException(@"Чтение топологии сети PLC", ex);
                _controller.Disconnect();
            }
            finally
            {
                if (!performCompleteRequired)
                    Complete();
            }
        }

        /// <summary>
        /// When there is no node, or its Tag is not a meter, ShowMeterParams(null) clears the grid.
        /// </summary>
        private void tvTopology_AfterSelect(object sender, TreeViewEventArgs e)
        {
            PlcTreeM225Meter? meter = null;
            if (e.Node != null && e.Node.Tag is PlcTreeM225Meter)
                meter = (PlcTreeM225Meter)e.Node.Tag;
            ShowMeterParams(meter);
            if (e.Node != null)
                e.Node.Expand();
        }

        private void tvTopology_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button changes the selection here, so the context menu opens on the
            // node under the pointer; clicking empty space sets the selection to null.
            if  (e.Button != MouseButtons.Right)
                return;
            TreeView tv = (TreeView)sender;
            System.Drawing.Point point_clicked = tv.PointToClient(System.Windows.Forms.Cursor.Position);
            TreeNode node = tv.GetNodeAt(point_clicked);
            tv.SelectedNode = node;
        }

        private void btnExportHtml_Click(object sender, EventArgs e)
        {
            // The export needs the owning device; without it nothing happens.
            DevicePLCParams devicePLCParams = (DevicePLCParams)Common.GetParentParams(_topologyPLCParams, ItemType.DevicePLC);
            if (devicePLCParams == null || devicePLCParams.DeviceParams == null)
                return;
            
            // RsLinkId is written as hex with at least two digits, e.g. 5 gives 05.
            HtmlTableExporter.MakeReportTopology(tvTopology,
                SettingsAttribute.EnumToStr(devicePLCParams.DeviceParams.Type),
                devicePLCParams.DeviceParams.RsLinkId.ToString("X2"));
        }

        private void OnReadTopology(TMy_Exception exc, ErrorCode errorCode, DateTime? dateRead, List<PlcTreeM225> nodeList)
        {
            // The controller may call back from another thread. The call is then sent
            // synchronously to the UI thread, and this pass returns without touching any control.
            if (this.InvokeRequired)
            {
                OnReadTopologyHandler handler = new OnReadTopologyHandler(OnReadTopology);
                this.Invoke(handler, new object[] { exc, errorCode, dateRead, nodeList });
                return;
            }

            try
            {
                Common.Log(String.Format(@"Завершение чтения топологии сети PLC, Exception={0}, ErrorCode={1}, DateRead={2}, NodeList.Count={3}",
                    exc != null ? exc.Message : "", (int)errorCode, dateRead, DataUtils.Count(nodeList)));
                // A reply arrived, so the timeout timer stops before any result is handled.
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException(@"Чтение топологии сети PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(String.Format(@"Ошибка чтения топологии сети PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(String.Format("Ошибка чтения топологии сети PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                List<PlcTreeM225Meter> topology = null;

                // The reply can hold trees for several devices; only the first entry whose Id
                // equals this device's Id is used.
                DevicePLCParams devicePLCParams = (DevicePLCParams)Common.GetParentParams(_topologyPLCParams, ItemType.DevicePLC);
                if (devicePLCParams == null || devicePLCParams.DeviceParams == null)
                    return;

                for (int i = 0; i < DataUtils.Count(nodeList); i++)
                {
                    if (nodeList[i].Id == devicePLCParams.DeviceParams.Id)
                    {
                        topology = nodeList[i].MetersList;
                        break;
                    }
                }

                if (topology == null)
                {
                    Common.ShowInfo("Отсутствует топология концентратора");
                    return;
                }

                // Export becomes available only after a read that found this device's topology.
                Common.SetEnabled(btnExportHtml, true);

                Common.Log("Число узлов в топологии:" + topology.Count);

                // The shown list is stored here, so Init redraws it when this params object is
                // shown again.
                _topologyPLCParams.Topology = topology;

                ShowTopology(_topologyPLCParams.Topology);

                Common.ShowInfo(@"Чтение топологии сети PLC - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException(@"Чтение топологии сети PLC", ex);
            }
            finally
            {
                // Runs on every path of the callback, errors included, matching the deferred
                // Complete in btnRead_Click.
                Complete();
            }
        }

        /// <summary>
        /// Re-enables only the read button; the export button stays as the read left it. It
        /// disconnects only if the client manager is connected and has no other work running, so a
        /// connection still in use stays open.
        /// </summary>
        private void Complete()
        {
            Common.SetEnabled(btnRead, true);

            if (_controller != null)
            {
                _controller.OnReadTopologyPLCHnd = null;

                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        private void ShowMeterParams(PlcTreeM225Meter? meter)
        {
            ParamsToEdit(meter, ref _editPLCParams);
            propsDeviceParams.SelectedObject = _editPLCParams; 
        }

        /// <summary>
        /// Copies one meter into the grid object. A missing meter sets the reference to null, so
        /// the grid shows nothing and the next meter creates a new object.
        /// </summary>
        private void ParamsToEdit(PlcTreeM225Meter? meter, ref EditTopologyPLCParams editPLCParams)
        {
            if (!meter.HasValue)
            {
                editPLCParams = null;
                return;
            }

            if (editPLCParams == null)
                editPLCParams = new EditTopologyPLCParams();

            // When bits 16 to 31 are all set, only the low 16 bits are shown; e.g. 0xFFFF0012
            // gives 18, while 12345 stays 12345.
            if ((meter.Value.Serial >> 16 & 0xFFFF) == 0xFFFF)
                editPLCParams.SerialNumber = meter.Value.Serial & 0xFFFF;
            else
                editPLCParams.SerialNumber = meter.Value.Serial;
            editPLCParams.MeterType = meter.Value.mType;

            // The channel list is rebuilt each time, because the object is reused between meters.
            editPLCParams.Channels.Clear();
            for (int i = 0; i < DataUtils.Count(meter.Value.Channels); i++)
            {
                EditTopologyPLCParams.EditChannel editChannel = new EditTopologyPLCParams.EditChannel();
                editChannel.ChannelType = meter.Value.Channels[i];
                editPLCParams.Channels.Add(editChannel);
            }
            editPLCParams.Status = meter.Value.Status;
            editPLCParams.ReadTimeout = meter.Value.ReadTimeout_ms;
            editPLCParams.ReadDt = meter.Value.LastReadMeterDt;
        }

        private void ShowTopology(List<PlcTreeM225Meter> topology)
        {
            ShowMeterParams(null);
            tvTopology.Nodes.Clear();
            if (topology == null)
                return;
            // Works on a copy, because AddNodeItems appends made-up concentrator entries that must
            // not end up in the stored topology.
            List<PlcTreeM225Meter> topologyUsed = new List<PlcTreeM225Meter>(topology);
            AddNodeItems(null, topologyUsed, tvTopology.Nodes);
        }

        /// <summary>
        /// Builds the tree recursively. With a null parent it adds the roots, otherwise the entries
        /// whose ParentId equals parentSerial, and after adding each node it recurses with that
        /// node's Serial.
        /// </summary>
        private void AddNodeItems(int? parentSerial, List<PlcTreeM225Meter> topology, TreeNodeCollection nodes)
        {
            if (parentSerial == null)
            {
                // count is the original length; entries appended below sit at count and beyond.
                int count = topology.Count;
                for (int i = 0; i < count; i++)
                {
                    // A ParentId whose top byte is 0xFF is taken as a concentrator id. If no entry
                    // for it was appended yet, one is appended with ParentId -1, so meters under
                    // an unlisted concentrator get a visible parent. The search starts at count,
                    // so it only prevents duplicates among the appended entries.
                    if (((topology[i].ParentId >> 24) & 0xFF) == 0xFF)
                    {
                        bool exists = false;
                        for (int j = count; j < topology.Count; j++)
                        {
                            if (topology[j].Serial == topology[i].ParentId)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            PlcTreeM225Meter conc = new PlcTreeM225Meter
                            {
                                Channels = new List<enum_Energy_Meter_ChannelType>(),
                                LastReadMeterDt = null,
                                ParentId = -1,
                                ReadTimeout_ms = 0,
                                Serial = topology[i].ParentId,
                                Status = EPlcMeterStatus.OK,
                                mType = EPLCIIMeterType.AutoDetect
                            };
                            topology.Add(conc);
                        }
                    }
                }
            }

            for (int i = 0; i < topology.Count; i++)
            {
                if (parentSerial != null)
                {
                    if (topology[i].ParentId != parentSerial)
                        continue;
                }
                else
                {
                    // At root level an entry is skipped when another entry has its ParentId as
                    // Serial, because it will be added under that parent instead.
                    bool exists = false;
                    for (int j = 0; j < topology.Count; j++)
                    {
                        if (j == i)
                            continue;
                        if (topology[j].Serial == topology[i].ParentId)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (exists)
                        continue;
                }
                PlcTreeM225Meter meter = topology[i];
                // An entry with Serial 0 is never shown, and its children are not reached through
                // it.
                if (meter.Serial == 0)
                    continue;
                TreeNode node = AddNodeMeter(meter, nodes);
                AddNodeItems(meter.Serial, topology, node.Nodes); // Дочерние сети
            }
        }

        private TreeNode AddNodeMeter(PlcTreeM225Meter meter, TreeNodeCollection nodes)
        {
            // Negative serials are shown as hex; e.g. -65518 becomes FFFF0012.
            TreeNode node = new TreeNode(meter.Serial < 0 ? meter.Serial.ToString("X2") : meter.Serial.ToString());

            if ((meter.Serial >> 16 & 0xFFFF) == 0xFFFF)
                node.ToolTipText = String.Format(@"Концентратор. Номер {0}", meter.Serial < 0 ? meter.Serial.ToString("X2") : meter.Serial.ToString());
            else
                node.ToolTipText = String.Format(@"Счетчик. Серийный номер {0}", meter.Serial < 0 ? meter.Serial.ToString("X2") : meter.Serial.ToString());

            // Orange for a negative serial with all upper 16 bits set; otherwise green for OK,
            // orange for NotExistInDesc and red for any other status.
            if (meter.Serial < 0 && (meter.Serial >> 16 & 0xFFFF) == 0xFFFF)
                node.ForeColor = Color.Orange;
            else if (meter.Status == EPlcMeterStatus.OK)
                node.ForeColor = Color.Green;
            else if(meter.Status == EPlcMeterStatus.NotExistInDesc)
                node.ForeColor = Color.Orange;
            else
                node.ForeColor = Color.Red;

            // The Tag holds the meter struct that AfterSelect reads back.
            node.Tag = meter;
            node.ImageIndex = _indexImageMeter;
            node.SelectedImageIndex = node.ImageIndex;
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Rebinds the shared control to new params. The controller is looked up from them, and the
        /// tree is redrawn from the stored topology, which also clears the grid.
        /// </summary>
        private void Init(ref TopologyPLCParams topologyPLCParams, IUpdateParams updateParams)
        {
            _topologyPLCParams = topologyPLCParams;
            _updateParams = updateParams;
            _controller = Common.GetController(_topologyPLCParams);
            ShowTopology(_topologyPLCParams.Topology);
        }
    }
}
