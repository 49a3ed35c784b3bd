/*
 * Provides a desktop window that turns a list of photos into one animated GIF, or each video or
 * animated WebP into its own GIF, and lets the user preview and save the results. Files enter the
 * input list through the file dialog or drag and drop, and both paths pass the same checks in
 * AddPaths. ConvertAll snapshots the settings, runs Engine work on a background task per job, and
 * adds each Result to the output list. Every job writes into its own folder under a per-window
 * temporary session directory, which is deleted when the window closes. The busy flag and the
 * cancellation source are shared by converting, closing and drag and drop.
 */
using BrinozoBrand;
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;

namespace RenveVex {
internal sealed class MainWindow:SlimForm{
 readonly ComboBox mode=new ComboBox(),fps=new ComboBox();readonly NumericUpDown width=new NumericUpDown(),seconds=new NumericUpDown(),start=new NumericUpDown(),length=new NumericUpDown();
 readonly ComboBox effect=new ComboBox();readonly NumericUpDown transitionSeconds=new NumericUpDown();readonly CheckBox loopTransition=new CheckBox();readonly FlowLayoutPanel effectBar=new FlowLayoutPanel();readonly Button effectPreview=new Button();
 readonly ListBox inputs=new ListBox(),outputs=new ListBox();readonly PictureBox preview=new PictureBox();
 readonly Label status=new Label(),note=new Label();readonly FlowLayoutPanel options=new FlowLayoutPanel(),bar=new FlowLayoutPanel();
 readonly Button convert=new Button(),cancel=new Button(),save=new Button(),zip=new Button();readonly ProgressBar progress=new ProgressBar();
 /// <summary>
 /// The session folder is unique per window because of the GUID, so two open windows never share
 /// temporary output. cts exists only while a conversion runs and is null otherwise.
 /// </summary>
 CancellationTokenSource cts;bool busy;readonly string session=Path.Combine(Path.GetTempPath(),"RenveVex",Guid.NewGuid().ToString("N"));
 internal StylePicker Styles;
 /// <summary>
 /// The test flag is only passed on to StylePicker. The session directory is created here because
 /// every conversion places its work folders inside it.
 /// </summary>
 public MainWindow(bool test=false){Text="belmetor 움짤 GIF · RENVEVEX STUDIO v1.0.7";Size=new Size(1280,840);MinimumSize=new Size(1080,720);StartPosition=FormStartPosition.CenterScreen;Font=new Font("맑은 고딕",10);BackColor=Color.FromArgb(242,246,252);ForeColor=Color.FromArgb(32,48,75);Icon=Icon.ExtractAssociatedIcon(Application.ExecutablePath);Directory.CreateDirectory(session);
 var top=new Panel{Dock=DockStyle.Top,Height=96,BackColor=Color.White,Padding=new Padding(24,8,18,8)};top.Controls.Add(new Label{Text="belmetor 움짤 GIF",Font=new Font(Font.FontFamily,25,FontStyle.Bold),ForeColor=Color.FromArgb(37,99,235),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft});top.Controls.Add(new PromoPanel{Width=350});
 // The first mode entry is photos and the second is video or animated WebP; the rest of the window
 // tests SelectedIndex 0 or 1 to tell them apart.
 bar.Dock=DockStyle.Top;bar.Height=58;bar.Padding=new Padding(16,10,0,0);bar.WrapContents=false;mode.DropDownStyle=ComboBoxStyle.DropDownList;mode.Items.AddRange(new object[]{"사진으로 만들기","동영상·움직이는 WebP"});mode.Width=220;mode.SelectedIndex=0;bar.Controls.Add(mode);bar.Controls.Add(Button("＋ 파일 추가",(_,__)=>AddFiles()));bar.Controls.Add(Button("선택 제거",(_,__)=>{var i=inputs.SelectedIndex;if(i>=0)inputs.Items.RemoveAt(i);}));bar.Controls.Add(Button("↑ 순서",(_,__)=>MoveItem(-1)));bar.Controls.Add(Button("↓ 순서",(_,__)=>MoveItem(1)));
 // Width runs from 160 to 800 in steps of 20 and starts at 640. Frame-rate index 3 selects "50".
 // The note label follows the panel width minus 32, but never drops below 200 pixels.
 options.Dock=DockStyle.Top;options.AutoSize=true;options.AutoSizeMode=AutoSizeMode.GrowAndShrink;options.Padding=new Padding(16,6,0,0);width.Minimum=160;width.Maximum=800;width.Increment=20;width.Value=640;seconds.Minimum=.1M;seconds.Maximum=60;seconds.DecimalPlaces=1;seconds.Increment=.1M;seconds.Value=1;start.Maximum=length.Maximum=86400;start.DecimalPlaces=length.DecimalPlaces=1;length.Value=0;Field("출력 너비",width);fps.DropDownStyle=ComboBoxStyle.DropDownList;fps.Items.AddRange(new[]{"20","30","40","50"});fps.SelectedIndex=3;Field("프레임",fps);Field("사진 유지(초)",seconds);Field("영상 시작(초)",start);Field("영상 길이(0=전체)",length);note.Text="사진 유지 시간 + 전환 시간으로 재생됩니다. 사진 1장은 전환 없음 · 결과 GIF 최대 9 MB.";note.AutoSize=false;note.Width=1100;note.Height=30;note.Margin=new Padding(0,9,0,0);options.SetFlowBreak(length,true);options.Controls.Add(note);options.Resize+=delegate{note.Width=Math.Max(200,options.ClientSize.Width-32);};
 // Transition time is limited to 0.2 to 2 seconds and starts at 0.6. Index 1 of
 // TransitionOptions.Names is the default effect.
 effectBar.Dock=DockStyle.Top;effectBar.AutoSize=true;effectBar.AutoSizeMode=AutoSizeMode.GrowAndShrink;effectBar.Padding=new Padding(16,5,16,8);effectBar.Controls.Add(new Label{Text="사진 전환",AutoSize=true,Margin=new Padding(0,7,8,0)});effect.DropDownStyle=ComboBoxStyle.DropDownList;effect.Items.AddRange(TransitionOptions.Names);effect.SelectedIndex=1;effect.Width=200;effectBar.Controls.Add(effect);effectBar.Controls.Add(new Label{Text="전환 시간(초)",AutoSize=true,Margin=new Padding(12,7,5,0)});transitionSeconds.Minimum=.2M;transitionSeconds.Maximum=2;transitionSeconds.DecimalPlaces=1;transitionSeconds.Increment=.1M;transitionSeconds.Value=.6M;transitionSeconds.Width=70;effectBar.Controls.Add(transitionSeconds);loopTransition.Text="마지막 → 첫 사진도 전환";loopTransition.AutoSize=true;loopTransition.Checked=true;loopTransition.Margin=new Padding(12,6,12,0);effectBar.Controls.Add(loopTransition);Configure(effectPreview,"효과 미리보기",delegate{PreviewEffect();});effectBar.Controls.Add(effectPreview);
 // The input list is cleared on a mode change because photo mode stores Photo objects while video
 // mode stores plain path strings, and later code casts by mode.
 mode.SelectedIndexChanged+=delegate{inputs.Items.Clear();effectBar.Enabled=mode.SelectedIndex==0;seconds.Enabled=mode.SelectedIndex==0;
 // Selecting a photo loads its own hold time into the seconds box, and editing the box writes the
 // value back to that photo. This is how each photo can keep its own duration. Assigning the item
 // back into the list refreshes its displayed entry.
 start.Enabled=length.Enabled=mode.SelectedIndex==1;note.Text=mode.SelectedIndex==0?"사진 유지 시간 + 전환 시간으로 재생됩니다. 사진 1장은 전환 없음 · 최대 9 MB":"영상·움직이는 WebP당 GIF 하나를 만듭니다. 길이 0은 시작 지점부터 끝까지입니다. · 최대 9 MB · 소리 없음";};start.Enabled=length.Enabled=false;inputs.SelectedIndexChanged+=delegate{if(inputs.SelectedItem is Photo p)seconds.Value=p.Seconds;};seconds.ValueChanged+=delegate{var i=inputs.SelectedIndex;if(i>=0&&inputs.Items[i] is Photo p){p.Seconds=seconds.Value;inputs.Items[i]=p;}};
 var body=new TableLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(16,0,16,0),ColumnCount=2,RowCount=1};body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,36));body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,64));var left=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,RowCount=4};left.RowStyles.Add(new RowStyle(SizeType.Absolute,28));left.RowStyles.Add(new RowStyle(SizeType.Percent,55));left.RowStyles.Add(new RowStyle(SizeType.Absolute,28));left.RowStyles.Add(new RowStyle(SizeType.Percent,45));left.Controls.Add(new Label{Text="변환할 파일 · 최대 20개",Dock=DockStyle.Fill},0,0);inputs.Dock=DockStyle.Fill;inputs.HorizontalScrollbar=true;left.Controls.Add(inputs,0,1);left.Controls.Add(new Label{Text="완료된 GIF · 선택하면 미리보기",Dock=DockStyle.Fill},0,2);outputs.Dock=DockStyle.Fill;outputs.HorizontalScrollbar=true;left.Controls.Add(outputs,0,3);preview.Dock=DockStyle.Fill;preview.SizeMode=PictureBoxSizeMode.Zoom;preview.BackColor=Color.White;body.Controls.Add(left,0,0);body.Controls.Add(preview,1,0);outputs.SelectedIndexChanged+=delegate{ShowResult();};
 var bottom=new Panel{Dock=DockStyle.Bottom,Height=116,Padding=new Padding(16,8,16,8)};var actions=new FlowLayoutPanel{Dock=DockStyle.Top,Height=44};Configure(convert,"GIF 만들기",async(_,__)=>await ConvertAll());Configure(cancel,"취소",delegate{cts?.Cancel();});Configure(save,"선택 GIF 저장",delegate{SaveSelected();});Configure(zip,"모두 ZIP 저장",delegate{SaveZip();});cancel.Enabled=save.Enabled=zip.Enabled=false;actions.Controls.AddRange(new Control[]{convert,cancel,save,zip});status.Text="사진 또는 동영상을 추가하세요. 파일은 이 PC에서 처리합니다.";status.Dock=DockStyle.Bottom;status.Height=30;progress.Dock=DockStyle.Bottom;progress.Height=8;bottom.Controls.Add(actions);bottom.Controls.Add(progress);bottom.Controls.Add(status);
 // The licence button opens a context menu with two entries: the third-party notices file next to
 // the executable, and a source download page. Both open through the shell. The menu disposes
 // itself when it closes.
 Styles=new StylePicker(this,"RenveVex",test,null);actions.Controls.Add(Styles);var licence=Button("라이선스 / 소스",delegate{var m=new ContextMenuStrip();m.Items.Add("오픈소스 및 이용조건",null,delegate{Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"ThirdPartyNotices.txt")){UseShellExecute=true});});m.Items.Add("대응 소스·빌드 자료 다운로드",null,delegate{Process.Start(new ProcessStartInfo("https://software.example/sources/RenveVex-1.0.5-FFmpeg-sources.tar.xz"){UseShellExecute=true});});m.Closed+=delegate{m.Dispose();};m.Show(Cursor.Position);});licence.Width=170;Styles.Width=190;actions.Controls.Add(licence);
 // Docked controls are laid out in reverse order of addition, so top is added last to sit highest
 // and body fills what remains. Closing during a conversion is refused and triggers cancellation
 // instead. After the window closes, the preview image is released and the session folder is
 // deleted, with errors ignored.
 Controls.Add(body);Controls.Add(bottom);Controls.Add(effectBar);Controls.Add(options);Controls.Add(bar);Controls.Add(top);Styles.Restore();AllowDrop=true;DragEnter+=delegate(object s,DragEventArgs e){if(!busy&&e.Data.GetDataPresent(DataFormats.FileDrop))e.Effect=DragDropEffects.Copy;};DragDrop+=delegate(object s,DragEventArgs e){if(!busy)AddPaths((string[])e.Data.GetData(DataFormats.FileDrop));};FormClosing+=delegate(object s,FormClosingEventArgs e){if(busy){e.Cancel=true;cts.Cancel();status.Text="작업을 취소하고 있습니다. 완료되면 창을 닫아 주세요.";}};FormClosed+=delegate{if(preview.Image!=null)preview.Image.Dispose();try{if(Directory.Exists(session))Directory.Delete(session,true);}catch{}};}
 /// <summary>
 /// Builds a fresh TransitionOptions from the current controls, so a conversion keeps the settings
 /// from the moment it started.
 /// </summary>
 TransitionOptions ReadEffect(){return new TransitionOptions{Effect=effect.SelectedIndex,Seconds=(double)transitionSeconds.Value,Loop=loopTransition.Checked};}
 /// <summary>
 /// Fits the first two photos to width 480, giving the second the first's height so both frames
 /// match. Once TransitionPreview holds both bitmaps, the locals are set to null so finally does
 /// not dispose images the dialog owns. If loading or construction throws, finally disposes
 /// whatever was created.
 /// </summary>
 void PreviewEffect(){if(inputs.Items.Count<2){MessageBox.Show(this,"사진을 2장 이상 추가한 뒤 미리보기 하세요.","전환 효과");return;}Bitmap a=null,b=null;try{a=Engine.FitPhoto(((Photo)inputs.Items[0]).Path,480,0);b=Engine.FitPhoto(((Photo)inputs.Items[1]).Path,480,a.Height);using(var p=new TransitionPreview(a,b,ReadEffect())){b=null;a=null;p.ShowDialog(this);}}catch(Exception ex){MessageBox.Show(this,ex.Message,"효과 미리보기");}finally{if(a!=null)a.Dispose();if(b!=null)b.Dispose();}}
 /// <summary>
 /// Field adds a caption and an 85-pixel control to the options row. Button builds a styled button
 /// through Configure.
 /// </summary>
 void Field(string text,Control c){options.Controls.Add(new Label{Text=text,AutoSize=true,Margin=new Padding(0,6,5,0)});c.Width=85;c.Margin=new Padding(0,2,12,0);options.Controls.Add(c);}Button Button(string text,EventHandler fn){var b=new Button();Configure(b,text,fn);return b;}
 void Configure(Button b,string text,EventHandler fn){b.Text=text;b.Size=new Size(135,36);b.BackColor=Color.White;b.FlatStyle=FlatStyle.Flat;b.FlatAppearance.BorderColor=Color.LightSteelBlue;b.Margin=new Padding(0,0,8,0);b.Click+=fn;}
 /// <summary>
 /// The dialog filter matches the current mode. Dropped files skip this filter, so AddPaths repeats
 /// the extension check.
 /// </summary>
 void AddFiles(){using(var d=new OpenFileDialog{Multiselect=true,Filter=mode.SelectedIndex==0?"사진|*.png;*.jpg;*.jpeg;*.bmp;*.webp":"동영상|*.mp4;*.mov;*.avi;*.mkv;*.webm;*.wmv;*.m4v;*.ts;*.webp"})if(d.ShowDialog(this)==DialogResult.OK)AddPaths(d.FileNames);}
 /// <summary>
 /// The checks run per path and stop at the first failure. Files already added stay in the list and
 /// the rest are skipped. Limits are 20 items, 200,000,000 bytes per file, and 1,073,741,824 bytes
 /// in total. For example, 900,000,000 bytes already listed plus a 180,000,000-byte file gives
 /// 1,080,000,000 and is rejected. An animated WebP is refused in photo mode.
 /// </summary>
 void AddPaths(string[] paths){try{foreach(var p in paths){if(inputs.Items.Count>=20)throw new Exception("파일은 최대 20개까지 추가할 수 있습니다.");string ext=Path.GetExtension(p).ToLowerInvariant();var ok=mode.SelectedIndex==0?new[]{".png",".jpg",".jpeg",".bmp",".webp"}:new[]{".mp4",".mov",".avi",".mkv",".webm",".wmv",".m4v",".ts",".webp"};if(!ok.Contains(ext))throw new Exception("선택한 모드에서 지원하지 않는 파일입니다: "+Path.GetFileName(p));if(ext==".webp"&&mode.SelectedIndex==0&&WebpCodec.Inspect(p).Animated)throw new Exception("움직이는 WebP는 상단에서 동영상·움직이는 WebP 모드를 선택해 추가하세요.");var info=new FileInfo(p);if(info.Length>200000000L)throw new Exception("파일당 200 MB 이하로 추가해 주세요.");long existing=inputs.Items.Cast<object>().Sum(x=>new FileInfo(x is Photo px?px.Path:(string)x).Length);if(existing+info.Length>1073741824L)throw new Exception("전체 입력은 1 GiB 이하로 추가해 주세요.");inputs.Items.Add(mode.SelectedIndex==0?(object)new Photo{Path=Path.GetFullPath(p),Seconds=seconds.Value}:Path.GetFullPath(p));}}catch(Exception ex){MessageBox.Show(this,ex.Message,"파일 추가");}}
 /// <summary>
 /// Swaps the selected item one place up (-1) or down (+1). Nothing happens if no item is selected
 /// or the move would leave the list.
 /// </summary>
 void MoveItem(int delta){int i=inputs.SelectedIndex,j=i+delta;if(i<0||j<0||j>=inputs.Items.Count)return;var x=inputs.Items[i];inputs.Items.RemoveAt(i);inputs.Items.Insert(j,x);inputs.SelectedIndex=j;}
 /// <summary>
 /// Every control value is read here on the UI thread because the background task cannot touch
 /// controls. The Progress object is created on this thread, so status reports from Engine are
 /// posted back to the UI.
 /// </summary>
 async Task ConvertAll(){if(busy||inputs.Items.Count==0)return;busy=true;cts=new CancellationTokenSource();bar.Enabled=options.Enabled=effectBar.Enabled=inputs.Enabled=convert.Enabled=false;cancel.Enabled=true;progress.Style=ProgressBarStyle.Marquee;int w=(int)width.Value,f=int.Parse((string)fps.SelectedItem);double clipStart=(double)start.Value,clipLength=(double)length.Value;var files=inputs.Items.Cast<object>().ToArray();bool photos=mode.SelectedIndex==0;var chosenEffect=ReadEffect();int done=0;string failure=null;var report=new Progress<string>(s=>status.Text=s);Action<string> update=s=>((IProgress<string>)report).Report(s);
 // Photo mode runs the loop once over all photos; video mode runs once per file with a
 // 9,000,000-byte limit. A file that fails shows a message and the loop moves on to the next. A
 // cancellation is rethrown to the outer catch and ends the whole run. After a success, everything
 // in the work folder except the result file is removed. A folder with no exported result is
 // deleted entirely. The finally block restores the controls, and save and ZIP are enabled only if
 // at least one result exists.
 try{for(int i=0;i<(photos?1:files.Length);i++){string work=Path.Combine(session,Guid.NewGuid().ToString("N"));Directory.CreateDirectory(work);bool exported=false;try{var r=await Task.Run(()=>photos?Engine.Photos(files.Cast<Photo>().ToList(),w,f,work,cts.Token,update,chosenEffect):Engine.Video((string)files[i],clipStart,clipLength,w,f,work,cts.Token,update,9000000L));r.Name=photos?"사진 움짤":Path.GetFileNameWithoutExtension((string)files[i]);outputs.Items.Add(r);outputs.SelectedIndex=outputs.Items.Count-1;exported=true;done++;try{foreach(var d in Directory.GetDirectories(work))Directory.Delete(d,true);foreach(var old in Directory.GetFiles(work))if(!string.Equals(old,r.Path,StringComparison.OrdinalIgnoreCase))File.Delete(old);}catch{}}catch(OperationCanceledException){throw;}catch(Exception ex){failure=ex.Message;MessageBox.Show(this,(photos?"사진":Path.GetFileName((string)files[i]))+"\r\n"+ex.Message,"변환 실패");}finally{if(!exported)try{Directory.Delete(work,true);}catch{}}}}catch(OperationCanceledException){failure="취소되었습니다. 완료된 GIF는 저장할 수 있습니다.";}finally{busy=false;cts.Dispose();cts=null;bar.Enabled=options.Enabled=inputs.Enabled=convert.Enabled=true;effectBar.Enabled=mode.SelectedIndex==0;cancel.Enabled=false;save.Enabled=zip.Enabled=outputs.Items.Count>0;progress.Style=ProgressBarStyle.Blocks;status.Text=failure??("변환 완료 · "+done+"개 · 각 GIF 9 MB 이하 확인 · 저장 버튼을 눌러 보관하세요.");}}
 /// <summary>
 /// The old preview image is detached and disposed before loading the new one, so images do not
 /// pile up as the selection changes.
 /// </summary>
 void ShowResult(){if(preview.Image!=null){var x=preview.Image;preview.Image=null;x.Dispose();}if(outputs.SelectedItem is Result r){preview.Image=Image.FromFile(r.Path);save.Enabled=zip.Enabled=true;}}
 /// <summary>
 /// Reports the saved file's size against the 9,000,000-byte limit.
 /// </summary>
 void SaveSelected(){if(!(outputs.SelectedItem is Result r))return;using(var d=new SaveFileDialog{Filter="GIF 이미지|*.gif",FileName=r.Name+".gif"})if(d.ShowDialog(this)==DialogResult.OK)try{Engine.Save(r.Path,d.FileName);status.Text="저장 완료 · "+new FileInfo(d.FileName).Length.ToString("N0")+" / 9,000,000 바이트";}catch(Exception ex){MessageBox.Show(this,ex.Message,"저장 실패");}}
 /// <summary>
 /// The archive is written to a temporary file beside the target and only then moved or swapped
 /// into place, so a failed Validate leaves any existing ZIP untouched. Entries are numbered in
 /// list order, with the first result becoming "01_" plus its name and ".gif". The finally block
 /// removes the temporary file if it still exists.
 /// </summary>
 void SaveZip(){if(outputs.Items.Count==0)return;using(var d=new SaveFileDialog{Filter="ZIP 파일|*.zip",FileName="belmetor-움짤.zip"})if(d.ShowDialog(this)==DialogResult.OK){string tmp=d.FileName+"."+Guid.NewGuid().ToString("N")+".tmp";try{using(var outFile=File.Create(tmp))using(var a=new ZipArchive(outFile,ZipArchiveMode.Create)){int n=0;foreach(Result r in outputs.Items){Engine.Validate(r.Path,9000000L);a.CreateEntryFromFile(r.Path,(++n).ToString("00")+"_"+r.Name+".gif");}}if(File.Exists(d.FileName))File.Replace(tmp,d.FileName,null);else File.Move(tmp,d.FileName);status.Text="ZIP 저장 완료 · 9 MB 제한은 ZIP 안의 각 GIF에 적용됩니다.";}catch(Exception x){MessageBox.Show(this,x.Message,"ZIP 저장 실패");}finally{if(File.Exists(tmp))File.Delete(tmp);}}
}
/// <summary>
/// Renders the whole window at its current size into a bitmap and saves it to the given path.
/// </summary>
internal void Shot(string path){using(var b=new Bitmap(Width,Height)){DrawToBitmap(b,new Rectangle(0,0,Width,Height));b.Save(path);}}}
}
