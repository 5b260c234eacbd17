/*
 * Builds one Windows Forms dialog that shows license text and collects a target folder and two
 * option flags, with the install button gated behind an acceptance checkbox. The constructor
 * creates every control and wires the events. The checkbox handler keeps the button's enabled
 * state and the status text in step with acceptance. RunInstallFromUi re-checks acceptance and the
 * folder, then calls InstallerCore.ExtractPayload and InstallerCore.CreateShortcuts in that order
 * on the UI thread. Progress reaches the bar and status label through a callback that pumps
 * messages. On success the dialog may launch the installed program and then closes; on an
 * exception it re-enables the buttons and shows the message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxlaLix
{
    /// <summary>
    /// Native, EULA-gated Bravivio installer — themed in dark blue &amp; antique orange hues.
    /// </summary>
    internal sealed class SetupForm : Form
    {
        /// <summary>
        /// These controls are fields because the event handlers and RunInstallFromUi read or change
        /// them after construction; every other control stays a local of the constructor.
        /// </summary>
        private TextBox targetDirBox, eulaBox;
        private CheckBox acceptEulaBox, desktopShortcutBox, launchAfterBox;
        private ProgressBar progressBar;
        private Label statusLabel;
        private Button installBtn, cancelBtn;

        /// <summary>
        /// defaultDir only seeds the folder box and eulaText only fills the read-only license box;
        /// neither is checked here, and the folder is validated only when the install starts.
        /// </summary>
        public SetupForm(string defaultDir, string eulaText)
        {
            // Paired with ResumeLayout at the end of the constructor, so the nested tables lay out
            // once after all controls are added rather than after each Add.
            SuspendLayout();

            // --- Form & native look ---
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            // Sizes below are written for 96 DPI and scaled by the ratio to the actual DPI; at 144
            // DPI the 660x530 client area becomes roughly 990x795.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Text = "Bravivio AI — Workstation Setup v4.0.0";
            this.Font = new Font("Segoe UI", 9.5F);
            this.ClientSize = new Size(660, 530);
            this.MinimumSize = new Size(560, 440);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(11, 16, 27); // Midnight
            this.ForeColor = Color.FromArgb(242, 236, 228); // Porcelain
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            // If the window is shrunk below the table's natural size, the content scrolls instead
            // of being cut off.
            this.AutoScroll = true;

            try
            {
                // Icon extraction can throw; the empty catch leaves the default form icon in that
                // case.
                this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch {}

            // --- Layout Table ---
            var root = new TableLayoutPanel();
            root.Dock = DockStyle.Fill;
            root.ColumnCount = 1;
            // The ten RowStyles below must match this count. Row 2 is the only percent row, so it
            // takes all height left over after the auto-sized rows.
            root.RowCount = 10;
            root.Padding = new Padding(20, 16, 20, 16);
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 0 Header
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 1 Subtitle
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F)); // 2 EULA box (fills space)
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 3 Accept checkbox
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 4 Dir label
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 5 Dir box + Browse
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 6 Checkboxes
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 7 Progress
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 8 Status
            root.RowStyles.Add(new RowStyle(SizeType.AutoSize));   // 9 Buttons
            Controls.Add(root);

            // Header
            var header = new Label();
            header.Text = "Bravivio AI — Lokale KI-Workstation installieren";
            header.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            header.ForeColor = Color.FromArgb(242, 222, 194); // Antique Orange
            header.AutoSize = true;
            header.Margin = new Padding(0, 0, 0, 4);
            root.Controls.Add(header, 0, 0);

            // Subtitle
            var sub = new Label();
            sub.Text = "Urheber: Max Mustermann · 100 % Offline & Lokal · Startet sauber im Vorschau-/Lizenzmodus";
            sub.Font = new Font("Segoe UI", 9.2F);
            sub.ForeColor = Color.FromArgb(154, 168, 188); // Silver
            sub.AutoSize = true;
            // A height of 0 in MaximumSize means no height limit, so this auto-sized label wraps
            // at 632 pixels and grows downward instead of widening the form.
            sub.MaximumSize = new Size(632, 0);
            sub.Margin = new Padding(0, 0, 0, 10);
            root.Controls.Add(sub, 0, 1);

            // EULA area (fills, multiline, scrollable)
            eulaBox = new TextBox();
            eulaBox.Multiline = true;
            eulaBox.ReadOnly = true;
            eulaBox.ScrollBars = ScrollBars.Vertical;
            eulaBox.BackColor = Color.FromArgb(17, 24, 39);
            eulaBox.ForeColor = Color.FromArgb(220, 224, 232);
            eulaBox.Font = new Font("Consolas", 8.8F);
            // Filling the percent row makes the license box the part that grows and shrinks with
            // the window, while MinimumSize keeps at least a few lines visible.
            eulaBox.Dock = DockStyle.Fill;
            eulaBox.MinimumSize = new Size(360, 115);
            eulaBox.Margin = new Padding(0, 0, 0, 8);
            eulaBox.Text = eulaText;
            root.Controls.Add(eulaBox, 0, 2);

            // Accept checkbox
            acceptEulaBox = new CheckBox();
            acceptEulaBox.Text = "Ich akzeptiere den Endbenutzer-Lizenzvertrag (EULA), die Systemvoraussetzungen (§ 327d BGB), KI-Transparenz (Art. 50 KI-VO) & LGPLv3-Hinweise.";
            // Unchecked at start so the install button, which is created disabled, stays disabled
            // until the user ticks this box.
            acceptEulaBox.Checked = false;
            acceptEulaBox.AutoSize = true;
            acceptEulaBox.MaximumSize = new Size(612, 0);
            acceptEulaBox.ForeColor = Color.FromArgb(242, 222, 194); // Antique orange highlight
            acceptEulaBox.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            acceptEulaBox.Margin = new Padding(0, 2, 0, 10);
            root.Controls.Add(acceptEulaBox, 0, 3);

            // Directory label
            var dirLbl = new Label();
            dirLbl.Text = "Zielordner für Programmdateien (Nutzerdaten bleiben sicher in %LOCALAPPDATA%\\Bravivio):";
            dirLbl.Font = new Font("Segoe UI", 9F);
            dirLbl.ForeColor = Color.FromArgb(242, 236, 228);
            dirLbl.AutoSize = true;
            dirLbl.MaximumSize = new Size(632, 0);
            dirLbl.Margin = new Padding(0, 0, 0, 4);
            root.Controls.Add(dirLbl, 0, 4);

            // Dir box + Browse
            var dirPanel = new TableLayoutPanel();
            dirPanel.Dock = DockStyle.Fill;
            dirPanel.AutoSize = true;
            dirPanel.ColumnCount = 2;
            dirPanel.RowCount = 1;
            dirPanel.Margin = new Padding(0, 0, 0, 8);
            dirPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // The text box column takes all remaining width, and the auto-sized column fits the
            // browse button exactly.
            dirPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            targetDirBox = new TextBox();
            targetDirBox.BackColor = Color.FromArgb(17, 24, 39);
            targetDirBox.ForeColor = Color.FromArgb(242, 236, 228);
            targetDirBox.Dock = DockStyle.Fill;
            targetDirBox.Margin = new Padding(0, 2, 8, 2);
            targetDirBox.Text = defaultDir;
            dirPanel.Controls.Add(targetDirBox, 0, 0);

            var browseBtn = new Button();
            browseBtn.Text = "Ändern…";
            browseBtn.FlatStyle = FlatStyle.Flat;
            browseBtn.BackColor = Color.FromArgb(23, 33, 51);
            browseBtn.ForeColor = Color.FromArgb(242, 236, 228);
            browseBtn.AutoSize = true;
            browseBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            browseBtn.MinimumSize = new Size(98, 30);
            browseBtn.Padding = new Padding(10, 3, 10, 3);
            browseBtn.Margin = new Padding(0, 0, 0, 0);
            browseBtn.Click += delegate(object sender, EventArgs e) {
                using (var dlg = new FolderBrowserDialog()) {
                    dlg.SelectedPath = targetDirBox.Text;
                    // If the user cancels, or the selection is empty or whitespace, the box keeps
                    // its previous text.
                    if (dlg.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dlg.SelectedPath)) {
                        targetDirBox.Text = dlg.SelectedPath;
                    }
                }
            };
            dirPanel.Controls.Add(browseBtn, 1, 0);
            root.Controls.Add(dirPanel, 0, 5);

            // Checkboxes
            var checkPanel = new FlowLayoutPanel();
            checkPanel.FlowDirection = FlowDirection.LeftToRight;
            // Wrapping lets the two options stack vertically when the window is too narrow for
            // both on one line.
            checkPanel.WrapContents = true;
            checkPanel.AutoSize = true;
            checkPanel.Dock = DockStyle.Fill;
            checkPanel.Margin = new Padding(0, 2, 0, 8);
            desktopShortcutBox = new CheckBox();
            desktopShortcutBox.Text = "Desktop-Verknüpfung erstellen";
            desktopShortcutBox.Checked = true;
            desktopShortcutBox.AutoSize = true;
            desktopShortcutBox.ForeColor = Color.FromArgb(242, 236, 228);
            desktopShortcutBox.Margin = new Padding(0, 2, 24, 2);
            checkPanel.Controls.Add(desktopShortcutBox);

            launchAfterBox = new CheckBox();
            launchAfterBox.Text = "Bravivio AI nach Einrichtung direkt starten";
            launchAfterBox.Checked = true;
            launchAfterBox.AutoSize = true;
            launchAfterBox.ForeColor = Color.FromArgb(242, 236, 228);
            launchAfterBox.Margin = new Padding(0, 2, 0, 2);
            checkPanel.Controls.Add(launchAfterBox);
            root.Controls.Add(checkPanel, 0, 6);

            // Progress
            progressBar = new ProgressBar();
            progressBar.Dock = DockStyle.Fill;
            progressBar.Height = 14;
            progressBar.Minimum = 0;
            // The 0–100 range matches the clamp in the progress callback in RunInstallFromUi.
            progressBar.Maximum = 100;
            progressBar.Margin = new Padding(0, 2, 0, 6);
            root.Controls.Add(progressBar, 0, 7);

            // Status
            statusLabel = new Label();
            statusLabel.Text = "Bitte zuerst die EULA-Bedingungen oben bestätigen.";
            statusLabel.ForeColor = Color.FromArgb(154, 168, 188);
            statusLabel.AutoSize = true;
            statusLabel.MaximumSize = new Size(632, 0);
            statusLabel.Margin = new Padding(0, 0, 0, 10);
            root.Controls.Add(statusLabel, 0, 8);

            // Buttons
            var buttons = new FlowLayoutPanel();
            // With right-to-left flow the first control added, the install button, sits at the
            // right edge and cancel appears to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.WrapContents = false;
            buttons.AutoSize = true;
            buttons.Dock = DockStyle.Fill;
            buttons.Margin = new Padding(0, 0, 0, 0);

            installBtn = new Button();
            installBtn.Text = "EULA akzeptieren & Installieren";
            installBtn.FlatStyle = FlatStyle.Flat;
            installBtn.BackColor = Color.FromArgb(212, 113, 59); // Pumpkin
            installBtn.ForeColor = Color.FromArgb(11, 16, 27); // Midnight
            installBtn.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            installBtn.AutoSize = true;
            installBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            installBtn.MinimumSize = new Size(240, 38);
            installBtn.Padding = new Padding(14, 6, 14, 6);
            installBtn.Margin = new Padding(10, 0, 0, 0);
            // Only the acceptance handler and the error path of RunInstallFromUi set this back to
            // enabled.
            installBtn.Enabled = false;
            installBtn.Click += delegate(object sender, EventArgs e) {
                RunInstallFromUi();
            };
            buttons.Controls.Add(installBtn);

            cancelBtn = new Button();
            cancelBtn.Text = "Abbrechen";
            cancelBtn.FlatStyle = FlatStyle.Flat;
            cancelBtn.BackColor = Color.FromArgb(23, 33, 51);
            cancelBtn.ForeColor = Color.FromArgb(242, 236, 228);
            cancelBtn.AutoSize = true;
            cancelBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            cancelBtn.MinimumSize = new Size(118, 38);
            cancelBtn.Padding = new Padding(12, 6, 12, 6);
            cancelBtn.Margin = new Padding(0, 0, 0, 0);
            cancelBtn.Click += delegate(object sender, EventArgs e) {
                // Cancel only closes the form. It is disabled while an install runs.
                Close();
            };
            buttons.Controls.Add(cancelBtn);
            root.Controls.Add(buttons, 0, 9);

            // Accept toggle events
            acceptEulaBox.CheckedChanged += delegate(object sender, EventArgs e) {
                // Both the button and the status text follow the checkbox, so unticking after
                // ticking disables install again and restores the prompt.
                installBtn.Enabled = acceptEulaBox.Checked;
                statusLabel.Text = acceptEulaBox.Checked ? "Bereit zur lokalen Installation." : "Bitte zuerst die EULA-Bedingungen oben bestätigen.";
            };

            // Clamp dialog size to the screen's working area (keeping a 24px margin)
            // so the installer is not clipped on small screens.
            Load += delegate(object sender, EventArgs e) {
                // WorkingArea is the usable area of the screen the form is on, excluding taskbars.
                var wa = Screen.FromControl(this).WorkingArea;
                // The 320 and 280 floors keep the limits positive on tiny screens. For example, a
                // 1024x600 working area gives maxW 1000 and maxH 576, so a DPI-scaled form 700
                // pixels tall is cut to 576.
                int maxW = Math.Max(320, wa.Width - 24);
                int maxH = Math.Max(280, wa.Height - 24);
                // MinimumSize is lowered first because WinForms raises any Size below MinimumSize
                // back up to it, which would undo the shrink below.
                if (this.MinimumSize.Width > maxW || this.MinimumSize.Height > maxH)
                    this.MinimumSize = new Size(Math.Min(this.MinimumSize.Width, maxW),
                                                Math.Min(this.MinimumSize.Height, maxH));
                if (this.Width > maxW || this.Height > maxH) {
                    Size = new Size(Math.Min(this.Width, maxW), Math.Min(this.Height, maxH));
                    // Re-centers the form for its new, smaller size.
                    CenterToScreen();
                }
            };

            // Passing true performs the layout that was deferred since SuspendLayout.
            ResumeLayout(true);
        }

        /// <summary>
        /// Runs the whole install synchronously on the UI thread: validate, lock the buttons,
        /// extract with progress, create shortcuts, optionally launch, then close or report the
        /// error.
        /// </summary>
        private void RunInstallFromUi()
        {
            // Acceptance is re-checked here even though the button is only enabled while the box
            // is ticked.
            if (!acceptEulaBox.Checked) {
                MessageBox.Show("Bitte zuerst die EULA-Bedingungen bestätigen.", "Hinweis");
                return;
            }

            // The ?? guards a null Text, and Trim makes whitespace-only input count as empty; "
            // " becomes "" and shows the message.
            var targetDir = (targetDirBox.Text ?? "").Trim();
            if (string.IsNullOrEmpty(targetDir)) {
                MessageBox.Show("Bitte einen gültigen Zielordner angeben.", "Hinweis");
                return;
            }

            // Both buttons are disabled because DoEvents in the progress callback processes
            // clicks. Without this, a second install or a Close could start in the middle of
            // extraction.
            installBtn.Enabled = false;
            cancelBtn.Enabled = false;

            try
            {
                InstallerCore.ExtractPayload(targetDir, delegate(int pct, string msg) {
                    // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped
                    // first; 120 becomes 100 and -5 becomes 0.
                    progressBar.Value = Math.Max(0, Math.Min(100, pct));
                    statusLabel.Text = msg;
                    // Lets the form repaint and process input while the extraction work keeps the
                    // UI thread busy.
                    Application.DoEvents();
                });

                // Reached only if extraction returned without throwing; the desktop flag is passed
                // exactly as the user left it.
                InstallerCore.CreateShortcuts(targetDir, desktopShortcutBox.Checked);
                statusLabel.Text = "Installation erfolgreich abgeschlossen!";

                if (launchAfterBox.Checked)
                {
                    var exePath = System.IO.Path.Combine(targetDir, "Bravivio AI.exe");
                    var lnkPath = System.IO.Path.Combine(targetDir, "Bravivio AI.lnk");
                    // Prefers the executable and falls back to the shortcut in the same folder; if
                    // neither exists, nothing is launched and no error is shown.
                    if (System.IO.File.Exists(exePath))
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo(exePath);
                        psi.WorkingDirectory = targetDir;
                        System.Diagnostics.Process.Start(psi);
                    }
                    else if (System.IO.File.Exists(lnkPath))
                    {
                        // UseShellExecute is set explicitly because a .lnk can only be opened
                        // through the shell, and its default differs between .NET Framework and
                        // .NET Core.
                        var psi = new System.Diagnostics.ProcessStartInfo(lnkPath);
                        psi.UseShellExecute = true;
                        psi.WorkingDirectory = targetDir;
                        System.Diagnostics.Process.Start(psi);
                    }
                }

                MessageBox.Show("Bravivio AI wurde erfolgreich installiert nach:\n" + targetDir,
                    "Bravivio AI Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Closes the form only after the user has dismissed the success message.
                Close();
            }
            catch (Exception ex)
            {
                // The install button is restored from the checkbox rather than set to true, so the
                // acceptance gate still holds. The progress bar and status label keep their last
                // values.
                installBtn.Enabled = acceptEulaBox.Checked;
                cancelBtn.Enabled = true;
                MessageBox.Show("Installationsfehler: " + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
