/*
 * A WinForms user control that stacks two ProEssentials charts at the same position and lets
 * callers switch which one shows. The constructor builds both charts, with only the Graph chart
 * visible at first, and then clears their X and Y data so each starts empty. The getters hand out
 * the chart controls themselves for outside configuration.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PeGraphContainer;

namespace PeGraphContainer
{
    public class PeGraph : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components = null;
        PesgoGraph Graph;
        Gigasoft.ProEssentials.Pego Pego1;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Graph = new PesgoGraph();
            this.Pego1 = new Gigasoft.ProEssentials.Pego();
            this.SuspendLayout();
            // 
            // Graph
            // 
            this.Graph.Location = new System.Drawing.Point(0, 0);
            this.Graph.Name = "Graph";
            this.Graph.Size = new System.Drawing.Size(345, 285);
            this.Graph.TabIndex = 0;
            this.Graph.Text = "pesgo1";
            // 
            // Pego1
            // 
            this.Pego1.Location = new System.Drawing.Point(0, 0);
            this.Pego1.Name = "Pego1";
            this.Pego1.Size = new System.Drawing.Size(345, 285);
            this.Pego1.TabIndex = 1;
            this.Pego1.Visible = false;
            this.Pego1.Text = "Pego1";
            //
            // PeGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.Pego1);
            this.Controls.Add(this.Graph);
            this.Name = "PeGraph";
            this.Size = new System.Drawing.Size(348, 288);
            this.ResumeLayout(false);
        }

        public PeGraph()
        {
            InitializeComponent();
            // This has to run after InitializeComponent, because that is where both chart objects
            // are created.
            Graph.PeData.X.Clear();
            Graph.PeData.Y.Clear();
            Pego1.PeData.X.Clear();
            Pego1.PeData.Y.Clear();
        }

        /// <summary>
        /// The live control is returned rather than a copy, so the caller's changes appear directly
        /// in this container.
        /// </summary>
        public Pesgo GetGraph()
        {
            return Graph;
        }
        public Pego GetPegoGraph()
        {
            return Pego1;
        }
        /// <summary>
        /// Both charts cover the same bounds, so each switch method hides one chart and shows the
        /// other.
        /// </summary>
        public void SetPegoVisible()
        {
            Graph.Visible = false;
            Pego1.Visible = true;
        }
        public void SetPesgoVisible()
        {
            Pego1.Visible = false;
            Graph.Visible = true;
        }
    }
}
