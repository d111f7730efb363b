namespace BridaRen
{
    partial class Form1
    {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.label1 = new System.Windows.Forms.Label();
            this.numHeightPatient = new System.Windows.Forms.NumericUpDown();
            this.numWeightPatient = new System.Windows.Forms.NumericUpDown();
            this.btnValidate = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numHeightPatient)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numWeightPatient)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Taille du patient en cm";
            // 
            // numHeightPatient
            // 
            this.numHeightPatient.Location = new System.Drawing.Point(12, 52);
            this.numHeightPatient.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.numHeightPatient.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numHeightPatient.Name = "numHeightPatient";
            this.numHeightPatient.Size = new System.Drawing.Size(120, 20);
            this.numHeightPatient.TabIndex = 1;
            this.numHeightPatient.Value = new decimal(new int[] {
            150,
            0,
            0,
            0});
            // 
            // numWeightPatient
            // 
            this.numWeightPatient.Location = new System.Drawing.Point(202, 52);
            this.numWeightPatient.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.numWeightPatient.Name = "numWeightPatient";
            this.numWeightPatient.Size = new System.Drawing.Size(120, 20);
            this.numWeightPatient.TabIndex = 2;
            this.numWeightPatient.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // btnValidate
            // 
            this.btnValidate.Location = new System.Drawing.Point(247, 81);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(75, 23);
            this.btnValidate.TabIndex = 3;
            this.btnValidate.Text = "Valider";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(199, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(113, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Poids du patient en kg";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(12, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(258, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Merci de saisir la taille et le poids du patient";
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(334, 111);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnValidate);
            this.Controls.Add(this.numWeightPatient);
            this.Controls.Add(this.numHeightPatient);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(350, 150);
            this.MinimumSize = new System.Drawing.Size(350, 150);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Interface Galvitix - WinspiroPRO";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numHeightPatient)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numWeightPatient)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numHeightPatient;
        private System.Windows.Forms.NumericUpDown numWeightPatient;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
