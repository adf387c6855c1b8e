namespace Brarito.TicketServices.KernelExtension
{
    partial class GetTicketsPrefPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_headerLabel = new System.Windows.Forms.Label();
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_getTicketsResponseTypeLabel = new System.Windows.Forms.Label();
            this.m_ResponseCodeComboBox = new System.Windows.Forms.ComboBox();
            this.m_TicketGroupsCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.m_TicketGroupsLabel = new System.Windows.Forms.Label();
            this.m_ticketGroupIdLabel = new System.Windows.Forms.Label();
            this.m_TicketGroupIdTextBox = new System.Windows.Forms.TextBox();
            this.m_LockGuidTextBox = new System.Windows.Forms.TextBox();
            this.m_LockGuidLabel = new System.Windows.Forms.Label();
            this.m_LockDurationTextBox = new System.Windows.Forms.TextBox();
            this.m_lockDurationLabel = new System.Windows.Forms.Label();
            this.m_suggestionTypeLabel = new System.Windows.Forms.Label();
            this.m_sectionTextBox = new System.Windows.Forms.TextBox();
            this.m_sectionLabel = new System.Windows.Forms.Label();
            this.m_rowTextBox = new System.Windows.Forms.TextBox();
            this.m_rowLabel = new System.Windows.Forms.Label();
            this.m_priceCodesComboBox = new System.Windows.Forms.ComboBox();
            this.m_PriceCodesLabel = new System.Windows.Forms.Label();
            this.m_pricePerTicketTextBox = new System.Windows.Forms.TextBox();
            this.m_pricePerTicketLabel = new System.Windows.Forms.Label();
            this.m_quantityTextBox = new System.Windows.Forms.TextBox();
            this.m_quantityLabel = new System.Windows.Forms.Label();
            this.m_priceCodeIdTextBox = new System.Windows.Forms.TextBox();
            this.m_priceCodeIdLabel = new System.Windows.Forms.Label();
            this.m_feePerTicketTextBox = new System.Windows.Forms.TextBox();
            this.m_feePerTicketLabel = new System.Windows.Forms.Label();
            this.m_taxPerTicketTextBox = new System.Windows.Forms.TextBox();
            this.m_taxPerTicketLabel = new System.Windows.Forms.Label();
            this.m_deliveryMethodLabel = new System.Windows.Forms.Label();
            this.m_DeliveryMethodCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.m_SuggestionTypeIdTextBox = new System.Windows.Forms.TextBox();
            this.m_SuggestionTypeNameTextBox = new System.Windows.Forms.TextBox();
            this.m_SuggestionTypeNameLabel = new System.Windows.Forms.Label();
            this.m_GenerateNewGuidButton = new System.Windows.Forms.Button();
            this.m_DisplayOrderTextBox = new System.Windows.Forms.TextBox();
            this.m_DisplayOrderLabel = new System.Windows.Forms.Label();
            this.m_simulateServerTimeoutCheckBox = new System.Windows.Forms.CheckBox();
            this.m_levelTextBox = new System.Windows.Forms.TextBox();
            this.m_levelLabel = new System.Windows.Forms.Label();
            this.m_zoneTextBox = new System.Windows.Forms.TextBox();
            this.m_zoneLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkGoldenrod;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 44;
            this.m_headerLabel.Text = "  Ticket Services: Get Tickets";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(33, 62);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 1;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.m_liveCallCheckBox_CheckedChanged);
            // 
            // m_simulateServerBusyCheckBox
            // 
            this.m_simulateServerBusyCheckBox.AutoSize = true;
            this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(33, 108);
            this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
            this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
            this.m_simulateServerBusyCheckBox.TabIndex = 3;
            this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
            this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateServerBusyCheckBox_CheckedChanged);
            // 
            // m_simulateCommunicationsFailureCheckBox
            // 
            this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
            this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(33, 85);
            this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
            this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
            this.m_simulateCommunicationsFailureCheckBox.TabIndex = 2;
            this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
            this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateCommunicationsFailureCheckBox_CheckedChanged);
            // 
            // m_getTicketsResponseTypeLabel
            // 
            this.m_getTicketsResponseTypeLabel.AutoSize = true;
            this.m_getTicketsResponseTypeLabel.Location = new System.Drawing.Point(30, 162);
            this.m_getTicketsResponseTypeLabel.Name = "m_getTicketsResponseTypeLabel";
            this.m_getTicketsResponseTypeLabel.Size = new System.Drawing.Size(143, 13);
            this.m_getTicketsResponseTypeLabel.TabIndex = 4;
            this.m_getTicketsResponseTypeLabel.Text = "Get Tickets Response Type:";
            // 
            // m_ResponseCodeComboBox
            // 
            this.m_ResponseCodeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ResponseCodeComboBox.FormattingEnabled = true;
            this.m_ResponseCodeComboBox.Location = new System.Drawing.Point(179, 159);
            this.m_ResponseCodeComboBox.Name = "m_ResponseCodeComboBox";
            this.m_ResponseCodeComboBox.Size = new System.Drawing.Size(200, 21);
            this.m_ResponseCodeComboBox.TabIndex = 5;
            this.m_ResponseCodeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_ResponseCodeComboBox_SelectedIndexChanged);
            // 
            // m_TicketGroupsCheckedListBox
            // 
            this.m_TicketGroupsCheckedListBox.FormattingEnabled = true;
            this.m_TicketGroupsCheckedListBox.Location = new System.Drawing.Point(179, 186);
            this.m_TicketGroupsCheckedListBox.Name = "m_TicketGroupsCheckedListBox";
            this.m_TicketGroupsCheckedListBox.Size = new System.Drawing.Size(200, 34);
            this.m_TicketGroupsCheckedListBox.TabIndex = 7;
            this.m_TicketGroupsCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_TicketGroupsCheckedListBox_ItemCheck);
            this.m_TicketGroupsCheckedListBox.SelectedIndexChanged += new System.EventHandler(this.m_TicketGroupsCheckedListBox_SelectedIndexChanged);
            // 
            // m_TicketGroupsLabel
            // 
            this.m_TicketGroupsLabel.AutoSize = true;
            this.m_TicketGroupsLabel.Location = new System.Drawing.Point(30, 186);
            this.m_TicketGroupsLabel.Name = "m_TicketGroupsLabel";
            this.m_TicketGroupsLabel.Size = new System.Drawing.Size(77, 13);
            this.m_TicketGroupsLabel.TabIndex = 6;
            this.m_TicketGroupsLabel.Text = "Ticket Groups:";
            // 
            // m_ticketGroupIdLabel
            // 
            this.m_ticketGroupIdLabel.AutoSize = true;
            this.m_ticketGroupIdLabel.Location = new System.Drawing.Point(30, 256);
            this.m_ticketGroupIdLabel.Name = "m_ticketGroupIdLabel";
            this.m_ticketGroupIdLabel.Size = new System.Drawing.Size(84, 13);
            this.m_ticketGroupIdLabel.TabIndex = 11;
            this.m_ticketGroupIdLabel.Text = "Ticket Group Id:";
            // 
            // m_TicketGroupIdTextBox
            // 
            this.m_TicketGroupIdTextBox.Enabled = false;
            this.m_TicketGroupIdTextBox.Location = new System.Drawing.Point(126, 253);
            this.m_TicketGroupIdTextBox.Name = "m_TicketGroupIdTextBox";
            this.m_TicketGroupIdTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_TicketGroupIdTextBox.TabIndex = 12;
            // 
            // m_LockGuidTextBox
            // 
            this.m_LockGuidTextBox.Enabled = false;
            this.m_LockGuidTextBox.Location = new System.Drawing.Point(126, 226);
            this.m_LockGuidTextBox.Name = "m_LockGuidTextBox";
            this.m_LockGuidTextBox.Size = new System.Drawing.Size(253, 20);
            this.m_LockGuidTextBox.TabIndex = 9;
            // 
            // m_LockGuidLabel
            // 
            this.m_LockGuidLabel.AutoSize = true;
            this.m_LockGuidLabel.Location = new System.Drawing.Point(30, 229);
            this.m_LockGuidLabel.Name = "m_LockGuidLabel";
            this.m_LockGuidLabel.Size = new System.Drawing.Size(59, 13);
            this.m_LockGuidLabel.TabIndex = 8;
            this.m_LockGuidLabel.Text = "Lock Guid:";
            // 
            // m_LockDurationTextBox
            // 
            this.m_LockDurationTextBox.Location = new System.Drawing.Point(126, 279);
            this.m_LockDurationTextBox.Name = "m_LockDurationTextBox";
            this.m_LockDurationTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_LockDurationTextBox.TabIndex = 14;
            this.m_LockDurationTextBox.Leave += new System.EventHandler(this.m_LockDurationTextBox_Leave);
            // 
            // m_lockDurationLabel
            // 
            this.m_lockDurationLabel.AutoSize = true;
            this.m_lockDurationLabel.Location = new System.Drawing.Point(30, 282);
            this.m_lockDurationLabel.Name = "m_lockDurationLabel";
            this.m_lockDurationLabel.Size = new System.Drawing.Size(77, 13);
            this.m_lockDurationLabel.TabIndex = 13;
            this.m_lockDurationLabel.Text = "Lock Duration:";
            // 
            // m_suggestionTypeLabel
            // 
            this.m_suggestionTypeLabel.AutoSize = true;
            this.m_suggestionTypeLabel.Location = new System.Drawing.Point(277, 256);
            this.m_suggestionTypeLabel.Name = "m_suggestionTypeLabel";
            this.m_suggestionTypeLabel.Size = new System.Drawing.Size(102, 13);
            this.m_suggestionTypeLabel.TabIndex = 17;
            this.m_suggestionTypeLabel.Text = "Suggestion Type Id:";
            // 
            // m_sectionTextBox
            // 
            this.m_sectionTextBox.Location = new System.Drawing.Point(126, 305);
            this.m_sectionTextBox.Name = "m_sectionTextBox";
            this.m_sectionTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_sectionTextBox.TabIndex = 16;
            this.m_sectionTextBox.Leave += new System.EventHandler(this.m_sectionTextBox_Leave);
            // 
            // m_sectionLabel
            // 
            this.m_sectionLabel.AutoSize = true;
            this.m_sectionLabel.Location = new System.Drawing.Point(30, 308);
            this.m_sectionLabel.Name = "m_sectionLabel";
            this.m_sectionLabel.Size = new System.Drawing.Size(46, 13);
            this.m_sectionLabel.TabIndex = 15;
            this.m_sectionLabel.Text = "Section:";
            // 
            // m_rowTextBox
            // 
            this.m_rowTextBox.Location = new System.Drawing.Point(385, 305);
            this.m_rowTextBox.Name = "m_rowTextBox";
            this.m_rowTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_rowTextBox.TabIndex = 22;
            this.m_rowTextBox.Leave += new System.EventHandler(this.m_rowTextBox_Leave);
            // 
            // m_rowLabel
            // 
            this.m_rowLabel.AutoSize = true;
            this.m_rowLabel.Location = new System.Drawing.Point(277, 308);
            this.m_rowLabel.Name = "m_rowLabel";
            this.m_rowLabel.Size = new System.Drawing.Size(32, 13);
            this.m_rowLabel.TabIndex = 21;
            this.m_rowLabel.Text = "Row:";
            // 
            // m_priceCodesComboBox
            // 
            this.m_priceCodesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_priceCodesComboBox.FormattingEnabled = true;
            this.m_priceCodesComboBox.Location = new System.Drawing.Point(126, 357);
            this.m_priceCodesComboBox.Name = "m_priceCodesComboBox";
            this.m_priceCodesComboBox.Size = new System.Drawing.Size(100, 21);
            this.m_priceCodesComboBox.TabIndex = 24;
            this.m_priceCodesComboBox.SelectedIndexChanged += new System.EventHandler(this.m_priceCodesComboBox_SelectedIndexChanged);
            // 
            // m_PriceCodesLabel
            // 
            this.m_PriceCodesLabel.AutoSize = true;
            this.m_PriceCodesLabel.Location = new System.Drawing.Point(30, 361);
            this.m_PriceCodesLabel.Name = "m_PriceCodesLabel";
            this.m_PriceCodesLabel.Size = new System.Drawing.Size(62, 13);
            this.m_PriceCodesLabel.TabIndex = 23;
            this.m_PriceCodesLabel.Text = "Price Code:";
            // 
            // m_pricePerTicketTextBox
            // 
            this.m_pricePerTicketTextBox.Location = new System.Drawing.Point(385, 357);
            this.m_pricePerTicketTextBox.Name = "m_pricePerTicketTextBox";
            this.m_pricePerTicketTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_pricePerTicketTextBox.TabIndex = 30;
            this.m_pricePerTicketTextBox.Leave += new System.EventHandler(this.m_pricePerTicketTextBox_Leave);
            // 
            // m_pricePerTicketLabel
            // 
            this.m_pricePerTicketLabel.AutoSize = true;
            this.m_pricePerTicketLabel.Location = new System.Drawing.Point(277, 361);
            this.m_pricePerTicketLabel.Name = "m_pricePerTicketLabel";
            this.m_pricePerTicketLabel.Size = new System.Drawing.Size(86, 13);
            this.m_pricePerTicketLabel.TabIndex = 29;
            this.m_pricePerTicketLabel.Text = "Price Per Ticket:";
            // 
            // m_quantityTextBox
            // 
            this.m_quantityTextBox.Location = new System.Drawing.Point(126, 408);
            this.m_quantityTextBox.Name = "m_quantityTextBox";
            this.m_quantityTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_quantityTextBox.TabIndex = 28;
            this.m_quantityTextBox.Leave += new System.EventHandler(this.m_quantityTextBox_Leave);
            // 
            // m_quantityLabel
            // 
            this.m_quantityLabel.AutoSize = true;
            this.m_quantityLabel.Location = new System.Drawing.Point(30, 411);
            this.m_quantityLabel.Name = "m_quantityLabel";
            this.m_quantityLabel.Size = new System.Drawing.Size(49, 13);
            this.m_quantityLabel.TabIndex = 27;
            this.m_quantityLabel.Text = "Quantity:";
            // 
            // m_priceCodeIdTextBox
            // 
            this.m_priceCodeIdTextBox.Enabled = false;
            this.m_priceCodeIdTextBox.Location = new System.Drawing.Point(126, 382);
            this.m_priceCodeIdTextBox.Name = "m_priceCodeIdTextBox";
            this.m_priceCodeIdTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_priceCodeIdTextBox.TabIndex = 26;
            // 
            // m_priceCodeIdLabel
            // 
            this.m_priceCodeIdLabel.AutoSize = true;
            this.m_priceCodeIdLabel.Location = new System.Drawing.Point(30, 385);
            this.m_priceCodeIdLabel.Name = "m_priceCodeIdLabel";
            this.m_priceCodeIdLabel.Size = new System.Drawing.Size(74, 13);
            this.m_priceCodeIdLabel.TabIndex = 25;
            this.m_priceCodeIdLabel.Text = "Price Code Id:";
            // 
            // m_feePerTicketTextBox
            // 
            this.m_feePerTicketTextBox.Location = new System.Drawing.Point(385, 382);
            this.m_feePerTicketTextBox.Name = "m_feePerTicketTextBox";
            this.m_feePerTicketTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_feePerTicketTextBox.TabIndex = 32;
            this.m_feePerTicketTextBox.Leave += new System.EventHandler(this.m_feePerTicketTextBox_Leave);
            // 
            // m_feePerTicketLabel
            // 
            this.m_feePerTicketLabel.AutoSize = true;
            this.m_feePerTicketLabel.Location = new System.Drawing.Point(277, 385);
            this.m_feePerTicketLabel.Name = "m_feePerTicketLabel";
            this.m_feePerTicketLabel.Size = new System.Drawing.Size(80, 13);
            this.m_feePerTicketLabel.TabIndex = 31;
            this.m_feePerTicketLabel.Text = "Fee Per Ticket:";
            // 
            // m_taxPerTicketTextBox
            // 
            this.m_taxPerTicketTextBox.Location = new System.Drawing.Point(385, 408);
            this.m_taxPerTicketTextBox.Name = "m_taxPerTicketTextBox";
            this.m_taxPerTicketTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_taxPerTicketTextBox.TabIndex = 34;
            this.m_taxPerTicketTextBox.Leave += new System.EventHandler(this.m_taxPerTicketTextBox_Leave);
            // 
            // m_taxPerTicketLabel
            // 
            this.m_taxPerTicketLabel.AutoSize = true;
            this.m_taxPerTicketLabel.Location = new System.Drawing.Point(277, 411);
            this.m_taxPerTicketLabel.Name = "m_taxPerTicketLabel";
            this.m_taxPerTicketLabel.Size = new System.Drawing.Size(80, 13);
            this.m_taxPerTicketLabel.TabIndex = 33;
            this.m_taxPerTicketLabel.Text = "Tax Per Ticket:";
            // 
            // m_deliveryMethodLabel
            // 
            this.m_deliveryMethodLabel.AutoSize = true;
            this.m_deliveryMethodLabel.Location = new System.Drawing.Point(30, 443);
            this.m_deliveryMethodLabel.Name = "m_deliveryMethodLabel";
            this.m_deliveryMethodLabel.Size = new System.Drawing.Size(87, 13);
            this.m_deliveryMethodLabel.TabIndex = 35;
            this.m_deliveryMethodLabel.Text = "Delivery Method:";
            // 
            // m_DeliveryMethodCheckedListBox
            // 
            this.m_DeliveryMethodCheckedListBox.CheckOnClick = true;
            this.m_DeliveryMethodCheckedListBox.FormattingEnabled = true;
            this.m_DeliveryMethodCheckedListBox.Location = new System.Drawing.Point(179, 437);
            this.m_DeliveryMethodCheckedListBox.Name = "m_DeliveryMethodCheckedListBox";
            this.m_DeliveryMethodCheckedListBox.Size = new System.Drawing.Size(200, 34);
            this.m_DeliveryMethodCheckedListBox.TabIndex = 36;
            this.m_DeliveryMethodCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.m_DeliveryMethodCheckedListBox_ItemCheck);
            // 
            // m_SuggestionTypeIdTextBox
            // 
            this.m_SuggestionTypeIdTextBox.Location = new System.Drawing.Point(385, 253);
            this.m_SuggestionTypeIdTextBox.Name = "m_SuggestionTypeIdTextBox";
            this.m_SuggestionTypeIdTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_SuggestionTypeIdTextBox.TabIndex = 18;
            this.m_SuggestionTypeIdTextBox.Leave += new System.EventHandler(this.m_SuggestionTypeIdTextBox_Leave);
            // 
            // m_SuggestionTypeNameTextBox
            // 
            this.m_SuggestionTypeNameTextBox.Location = new System.Drawing.Point(385, 279);
            this.m_SuggestionTypeNameTextBox.Name = "m_SuggestionTypeNameTextBox";
            this.m_SuggestionTypeNameTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_SuggestionTypeNameTextBox.TabIndex = 20;
            this.m_SuggestionTypeNameTextBox.Leave += new System.EventHandler(this.m_SuggestionTypeNameTextBox_Leave);
            // 
            // m_SuggestionTypeNameLabel
            // 
            this.m_SuggestionTypeNameLabel.AutoSize = true;
            this.m_SuggestionTypeNameLabel.Location = new System.Drawing.Point(277, 282);
            this.m_SuggestionTypeNameLabel.Name = "m_SuggestionTypeNameLabel";
            this.m_SuggestionTypeNameLabel.Size = new System.Drawing.Size(90, 13);
            this.m_SuggestionTypeNameLabel.TabIndex = 19;
            this.m_SuggestionTypeNameLabel.Text = "Suggestion Type:";
            // 
            // m_GenerateNewGuidButton
            // 
            this.m_GenerateNewGuidButton.Location = new System.Drawing.Point(385, 224);
            this.m_GenerateNewGuidButton.Name = "m_GenerateNewGuidButton";
            this.m_GenerateNewGuidButton.Size = new System.Drawing.Size(100, 23);
            this.m_GenerateNewGuidButton.TabIndex = 10;
            this.m_GenerateNewGuidButton.Text = "Generate New";
            this.m_GenerateNewGuidButton.UseVisualStyleBackColor = true;
            this.m_GenerateNewGuidButton.Click += new System.EventHandler(this.m_GenerateNewGuidButton_Click);
            // 
            // m_DisplayOrderTextBox
            // 
            this.m_DisplayOrderTextBox.Location = new System.Drawing.Point(126, 477);
            this.m_DisplayOrderTextBox.Name = "m_DisplayOrderTextBox";
            this.m_DisplayOrderTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_DisplayOrderTextBox.TabIndex = 38;
            this.m_DisplayOrderTextBox.Leave += new System.EventHandler(this.m_DisplayOrderTextBox_Leave);
            // 
            // m_DisplayOrderLabel
            // 
            this.m_DisplayOrderLabel.AutoSize = true;
            this.m_DisplayOrderLabel.Location = new System.Drawing.Point(30, 480);
            this.m_DisplayOrderLabel.Name = "m_DisplayOrderLabel";
            this.m_DisplayOrderLabel.Size = new System.Drawing.Size(73, 13);
            this.m_DisplayOrderLabel.TabIndex = 37;
            this.m_DisplayOrderLabel.Text = "Display Order:";
            // 
            // m_simulateServerTimeoutCheckBox
            // 
            this.m_simulateServerTimeoutCheckBox.AutoSize = true;
            this.m_simulateServerTimeoutCheckBox.Location = new System.Drawing.Point(33, 131);
            this.m_simulateServerTimeoutCheckBox.Name = "m_simulateServerTimeoutCheckBox";
            this.m_simulateServerTimeoutCheckBox.Size = new System.Drawing.Size(141, 17);
            this.m_simulateServerTimeoutCheckBox.TabIndex = 45;
            this.m_simulateServerTimeoutCheckBox.Text = "Simulate Server Timeout";
            this.m_simulateServerTimeoutCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerTimeoutCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateServerTimeoutCheckBox_CheckedChanged);
            // 
            // m_levelTextBox
            // 
            this.m_levelTextBox.Location = new System.Drawing.Point(385, 332);
            this.m_levelTextBox.Name = "m_levelTextBox";
            this.m_levelTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_levelTextBox.TabIndex = 49;
            this.m_levelTextBox.Leave += new System.EventHandler(this.m_levelTextBox_Leave);
            // 
            // m_levelLabel
            // 
            this.m_levelLabel.AutoSize = true;
            this.m_levelLabel.Location = new System.Drawing.Point(277, 335);
            this.m_levelLabel.Name = "m_levelLabel";
            this.m_levelLabel.Size = new System.Drawing.Size(36, 13);
            this.m_levelLabel.TabIndex = 48;
            this.m_levelLabel.Text = "Level:";
            // 
            // m_zoneTextBox
            // 
            this.m_zoneTextBox.Location = new System.Drawing.Point(126, 332);
            this.m_zoneTextBox.Name = "m_zoneTextBox";
            this.m_zoneTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_zoneTextBox.TabIndex = 47;
            this.m_zoneTextBox.Leave += new System.EventHandler(this.m_zoneTextBox_Leave);
            // 
            // m_zoneLabel
            // 
            this.m_zoneLabel.AutoSize = true;
            this.m_zoneLabel.Location = new System.Drawing.Point(30, 335);
            this.m_zoneLabel.Name = "m_zoneLabel";
            this.m_zoneLabel.Size = new System.Drawing.Size(35, 13);
            this.m_zoneLabel.TabIndex = 46;
            this.m_zoneLabel.Text = "Zone:";
            // 
            // GetTicketsPrefPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_levelTextBox);
            this.Controls.Add(this.m_levelLabel);
            this.Controls.Add(this.m_zoneTextBox);
            this.Controls.Add(this.m_zoneLabel);
            this.Controls.Add(this.m_simulateServerTimeoutCheckBox);
            this.Controls.Add(this.m_DisplayOrderTextBox);
            this.Controls.Add(this.m_DisplayOrderLabel);
            this.Controls.Add(this.m_GenerateNewGuidButton);
            this.Controls.Add(this.m_SuggestionTypeNameTextBox);
            this.Controls.Add(this.m_SuggestionTypeNameLabel);
            this.Controls.Add(this.m_SuggestionTypeIdTextBox);
            this.Controls.Add(this.m_DeliveryMethodCheckedListBox);
            this.Controls.Add(this.m_deliveryMethodLabel);
            this.Controls.Add(this.m_taxPerTicketTextBox);
            this.Controls.Add(this.m_taxPerTicketLabel);
            this.Controls.Add(this.m_feePerTicketTextBox);
            this.Controls.Add(this.m_feePerTicketLabel);
            this.Controls.Add(this.m_pricePerTicketTextBox);
            this.Controls.Add(this.m_pricePerTicketLabel);
            this.Controls.Add(this.m_quantityTextBox);
            this.Controls.Add(this.m_quantityLabel);
            this.Controls.Add(this.m_priceCodeIdTextBox);
            this.Controls.Add(this.m_priceCodeIdLabel);
            this.Controls.Add(this.m_priceCodesComboBox);
            this.Controls.Add(this.m_PriceCodesLabel);
            this.Controls.Add(this.m_rowTextBox);
            this.Controls.Add(this.m_rowLabel);
            this.Controls.Add(this.m_sectionTextBox);
            this.Controls.Add(this.m_sectionLabel);
            this.Controls.Add(this.m_suggestionTypeLabel);
            this.Controls.Add(this.m_LockDurationTextBox);
            this.Controls.Add(this.m_lockDurationLabel);
            this.Controls.Add(this.m_LockGuidTextBox);
            this.Controls.Add(this.m_LockGuidLabel);
            this.Controls.Add(this.m_TicketGroupIdTextBox);
            this.Controls.Add(this.m_ticketGroupIdLabel);
            this.Controls.Add(this.m_TicketGroupsLabel);
            this.Controls.Add(this.m_TicketGroupsCheckedListBox);
            this.Controls.Add(this.m_ResponseCodeComboBox);
            this.Controls.Add(this.m_getTicketsResponseTypeLabel);
            this.Controls.Add(this.m_simulateServerBusyCheckBox);
            this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Controls.Add(this.m_headerLabel);
            this.Name = "GetTicketsPrefPage";
            this.Size = new System.Drawing.Size(542, 506);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_headerLabel;
        private System.Windows.Forms.CheckBox m_liveCallCheckBox;
        private System.Windows.Forms.CheckBox m_simulateServerBusyCheckBox;
        private System.Windows.Forms.CheckBox m_simulateCommunicationsFailureCheckBox;
        private System.Windows.Forms.Label m_getTicketsResponseTypeLabel;
        private System.Windows.Forms.ComboBox m_ResponseCodeComboBox;
        private System.Windows.Forms.CheckedListBox m_TicketGroupsCheckedListBox;
        private System.Windows.Forms.Label m_TicketGroupsLabel;
        private System.Windows.Forms.Label m_ticketGroupIdLabel;
        private System.Windows.Forms.TextBox m_TicketGroupIdTextBox;
        private System.Windows.Forms.TextBox m_LockGuidTextBox;
        private System.Windows.Forms.Label m_LockGuidLabel;
        private System.Windows.Forms.TextBox m_LockDurationTextBox;
        private System.Windows.Forms.Label m_lockDurationLabel;
        private System.Windows.Forms.Label m_suggestionTypeLabel;
        private System.Windows.Forms.TextBox m_sectionTextBox;
        private System.Windows.Forms.Label m_sectionLabel;
        private System.Windows.Forms.TextBox m_rowTextBox;
        private System.Windows.Forms.Label m_rowLabel;
        private System.Windows.Forms.ComboBox m_priceCodesComboBox;
        private System.Windows.Forms.Label m_PriceCodesLabel;
        private System.Windows.Forms.TextBox m_pricePerTicketTextBox;
        private System.Windows.Forms.Label m_pricePerTicketLabel;
        private System.Windows.Forms.TextBox m_quantityTextBox;
        private System.Windows.Forms.Label m_quantityLabel;
        private System.Windows.Forms.TextBox m_priceCodeIdTextBox;
        private System.Windows.Forms.Label m_priceCodeIdLabel;
        private System.Windows.Forms.TextBox m_feePerTicketTextBox;
        private System.Windows.Forms.Label m_feePerTicketLabel;
        private System.Windows.Forms.TextBox m_taxPerTicketTextBox;
        private System.Windows.Forms.Label m_taxPerTicketLabel;
        private System.Windows.Forms.Label m_deliveryMethodLabel;
        private System.Windows.Forms.CheckedListBox m_DeliveryMethodCheckedListBox;
        private System.Windows.Forms.TextBox m_SuggestionTypeIdTextBox;
        private System.Windows.Forms.TextBox m_SuggestionTypeNameTextBox;
        private System.Windows.Forms.Label m_SuggestionTypeNameLabel;
        private System.Windows.Forms.Button m_GenerateNewGuidButton;
        private System.Windows.Forms.TextBox m_DisplayOrderTextBox;
        private System.Windows.Forms.Label m_DisplayOrderLabel;
        private System.Windows.Forms.CheckBox m_simulateServerTimeoutCheckBox;
        private System.Windows.Forms.TextBox m_levelTextBox;
        private System.Windows.Forms.Label m_levelLabel;
        private System.Windows.Forms.TextBox m_zoneTextBox;
        private System.Windows.Forms.Label m_zoneLabel;
    }
}
