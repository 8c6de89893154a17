/*
 * Shows a dialog with a checkbox tree of news wires and their services, where the user picks which
 * ones to include. The constructor adds one top-level node per wire and one child per service, and
 * links each node and its IWireInfo both ways through their Tag properties. The code-string
 * properties depend on that link. Selections are read and written as strings of joined codes,
 * which the setters split into two-character pieces. Node clicks keep wires and services
 * consistent, and OK is refused until at least one code is included.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using DorraNo.IxlaNex.API.News;

namespace DorraNo.IxlaNex.SDK.Samples.Shared
{
    public class WiresSelectionWnd : Form, IWiresSelectionUI
    {
        private List<IWireInfo> m_Wires;

        private System.ComponentModel.IContainer components = null;
        private Button m_btnOk;
        private Button m_btnCancel;
        private LinkLabel m_btnClearAll;
        private LinkLabel m_btnSelectAll;
        private TreeView m_tvNewsWires;

        /// <summary>
        /// InitializeComponent must run first so the tree exists before PopulateTheTree fills it.
        /// Populating also sets each IWireInfo.Tag, which the setters later cast to TreeNode.
        /// </summary>
        public WiresSelectionWnd(List<IWireInfo> wires)
        {
            this.InitializeComponent();
            m_Wires = wires;
            this.PopulateTheTree();
            this.ExpandAllWires();
        }

        /// <summary>
        /// True only when every top-level wire node is checked; service checks are not examined. An
        /// empty tree gives true.
        /// </summary>
        public bool AllWiresIncluded
        {
            get
            {
                foreach (TreeNode wireNode in m_tvNewsWires.Nodes)
                {
                    if (wireNode.Checked == false)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A checked wire adds only its own code, standing for all its services. An unchecked wire
        /// adds the codes of its checked services instead. For example, wire A checked and wire B
        /// unchecked with its service B2 checked gives A's code followed by B2's code.
        /// </summary>
        public string IncludedWireCodes
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (TreeNode wireNode in m_tvNewsWires.Nodes )
                {
                    if (wireNode.Checked == true)
                    {
                        sb.Append(((IWireInfo)wireNode.Tag).Code);
                    }
                    else if (wireNode.Nodes.Count > 0)
                    {
                        foreach (TreeNode serviceNode in wireNode.Nodes)
                        {
                            if (serviceNode.Checked == true)
                            {
                                sb.Append(((IWireInfo)serviceNode.Tag).Code);
                            }
                        }
                    }
                }
                return sb.ToString();
            }
            set
            {
                // Clears everything, then checks the node of each code found in m_Wires, and for a
                // wire also all its services. Codes not found are skipped. The value's length must
                // be even, since Substring on a final single character throws.
                this.CheckAllWires(false);
                IWireInfo wireInfo;

                for (int index = 0; index < value.Length; index += 2)
                {
                    if (WireSources.FindWireInfo(m_Wires, value.Substring(index, 2), out wireInfo))
                    {
                        ((TreeNode)wireInfo.Tag).Checked = true;
                        if (wireInfo.HasChildren)
                        {
                            foreach(IWireInfo childWire in wireInfo.Children)
                            {
                                ((TreeNode)childWire.Tag).Checked = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the mirror of IncludedWireCodes. An unchecked wire with no services adds its own
        /// code. An unchecked wire with services adds only the codes of its unchecked services. A
        /// checked wire adds nothing.
        /// </summary>
        public string ExcludedWireCodes
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (TreeNode wireNode in m_tvNewsWires.Nodes)
                {
                    if (wireNode.Checked == false)
                    {
                        if (wireNode.Nodes.Count <= 0)
                        {
                            sb.Append(((IWireInfo)wireNode.Tag).Code);
                        }
                        else
                        {
                            foreach (TreeNode serviceNode in wireNode.Nodes)
                            {
                                if (serviceNode.Checked == false)
                                {
                                    sb.Append(((IWireInfo)serviceNode.Tag).Code);
                                }
                            }
                        }
                    }
                }
                return sb.ToString();
            }
            set
            {
                // Starts from everything checked, then unchecks each listed code found in m_Wires.
                // Codes not found are ignored, and as in the included setter the value must have
                // even length.
                this.CheckAllWires(true);
                IWireInfo wireInfo;

                for (int index = 0; index < value.Length; index += 2)
                {
                    if (WireSources.FindWireInfo(m_Wires, value.Substring(index, 2), out wireInfo))
                    {
                        TreeNode node = (TreeNode)wireInfo.Tag;
                        node.Checked = false;
                        // An unchecked service also unchecks its wire, so the wire no longer reads
                        // as wholly included. An unchecked wire unchecks its services, as a click
                        // on it does.
                        if (node.Parent != null)
                            node.Parent.Checked = false;
                        foreach (TreeNode serviceNode in node.Nodes)
                            serviceNode.Checked = false;
                    }
                }
            }
        }

        private void PopulateTheTree()
        {
            m_tvNewsWires.Nodes.Clear();
            string itemDisplay;
            TreeNode wireNode;
            TreeNode parentNode;

            foreach (IWireInfo wireInfo in m_Wires)
            {
                itemDisplay = String.Format("{0} -- {1} -- {2}", 
                    wireInfo.Description, 
                    wireInfo.Code, 
                    wireInfo.ExtDisplayCode);
                wireNode = m_tvNewsWires.Nodes.Add(itemDisplay);
                wireNode.Tag = wireInfo;
                // The node's Tag gives the getters the IWireInfo, and the info's Tag gives the
                // setters the node.
                wireInfo.Tag = wireNode;

                parentNode = wireNode;
                // Now generate all the children nodes.
                foreach (IWireInfo serviceInfo in wireInfo.Children)
                {
                    itemDisplay = String.Format("{0} -- {1} -- {2}", 
                        serviceInfo.Description, 
                        serviceInfo.Code, 
                        serviceInfo.DisplayCode);
                    wireNode=parentNode.Nodes.Add(itemDisplay);
                    wireNode.Tag = serviceInfo;
                    serviceInfo.Tag = wireNode;
                }
            }
        }

        private void ExpandAllWires()
        {
            m_tvNewsWires.ExpandAll();
        }

        private void CheckAllWires(bool check)
        {
            foreach(TreeNode wireNode in m_tvNewsWires.Nodes)
            {
                wireNode.Checked = check;
                foreach (TreeNode serviceNode in wireNode.Nodes)
                    serviceNode.Checked = check;
            }
        }

        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            this.CheckAllWires(true);
        }

        private void btnClearAll_Click(object sender, System.EventArgs e)
        {
            this.CheckAllWires(false);
        }

        private void m_btnOk_Click(object sender, System.EventArgs e)
        {
            // An empty IncludedWireCodes means no wire or service is checked, so the dialog stays
            // open with an error instead of returning OK.
            if (this.IncludedWireCodes.Length == 0)
            {
                MessageBoxWnd.Show("Error", "The user must select at least one wire.");
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void m_btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// This is attached only to mouse clicks, so Checked changes made in code do not trigger
        /// it. Unchecking a service unchecks its wire, and any click on a wire copies the wire's
        /// current state to all its services. Checking a service does not check its wire.
        /// </summary>
        private void m_tvNewsWires_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Parent != null)
            {
                if (e.Node.Checked == false)
                {
                    e.Node.Parent.Checked = false;
                }
            }
            else if (e.Node.Nodes.Count > 0)
            {
                foreach (TreeNode childNode in e.Node.Nodes)
                {
                    childNode.Checked = e.Node.Checked;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The buttons and links anchor to the bottom-left and the tree to all four sides, so
        /// resizing the dialog only grows the tree.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnClearAll = new System.Windows.Forms.LinkLabel();
            this.m_btnSelectAll = new System.Windows.Forms.LinkLabel();
            this.m_tvNewsWires = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // m_btnOk
            // 
            this.m_btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnOk.Location = new System.Drawing.Point(155, 489);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(75, 23);
            this.m_btnOk.TabIndex = 0;
            this.m_btnOk.Text = "Ok";
            this.m_btnOk.UseVisualStyleBackColor = true;
            this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnCancel.Location = new System.Drawing.Point(250, 489);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 1;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnClearAll
            // 
            this.m_btnClearAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnClearAll.AutoSize = true;
            this.m_btnClearAll.Location = new System.Drawing.Point(12, 494);
            this.m_btnClearAll.Name = "m_btnClearAll";
            this.m_btnClearAll.Size = new System.Drawing.Size(45, 13);
            this.m_btnClearAll.TabIndex = 2;
            this.m_btnClearAll.TabStop = true;
            this.m_btnClearAll.Text = "Clear All";
            this.m_btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
            // 
            // m_btnSelectAll
            // 
            this.m_btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_btnSelectAll.AutoSize = true;
            this.m_btnSelectAll.Location = new System.Drawing.Point(82, 494);
            this.m_btnSelectAll.Name = "m_btnSelectAll";
            this.m_btnSelectAll.Size = new System.Drawing.Size(51, 13);
            this.m_btnSelectAll.TabIndex = 3;
            this.m_btnSelectAll.TabStop = true;
            this.m_btnSelectAll.Text = "Select All";
            this.m_btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // m_tvNewsWires
            // 
            this.m_tvNewsWires.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tvNewsWires.CheckBoxes = true;
            this.m_tvNewsWires.Location = new System.Drawing.Point(-1, -1);
            this.m_tvNewsWires.Name = "m_tvNewsWires";
            this.m_tvNewsWires.Size = new System.Drawing.Size(415, 484);
            this.m_tvNewsWires.TabIndex = 4;
            this.m_tvNewsWires.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.m_tvNewsWires_NodeMouseClick);
            // 
            // WiresSelectionWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 524);
            this.Controls.Add(this.m_tvNewsWires);
            this.Controls.Add(this.m_btnSelectAll);
            this.Controls.Add(this.m_btnClearAll);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(343, 226);
            this.Name = "WiresSelectionWnd";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Wires Selection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
