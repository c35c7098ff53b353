/*
 * Collects incoming order files for one EDI configuration into an inbox folder. Each file is
 * turned into orders using the record scheme picked by its layout code, then archived under a
 * dated read folder. RealizaLeitura runs the whole path: it gathers files by folder, FTP or web
 * service, then takes a snapshot of the inbox. For each file it extracts ZIP entries, tests the
 * layout filter, walks the lines through one large switch that builds Pedido and PedidoItem
 * objects, then moves the file and wraps its orders in EDIArquivo entries. Parse state lives in
 * locals reset for every file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using System.Text;
using System.Linq;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Globalization;
using System.Diagnostics.PerformanceData;
using EDICore.Entity;

namespace EDICore
{
    /// <summary>
    /// Every member is static, and the only field is the shared culture. The class is used without
    /// instances and keeps no state of its own between calls. The only state that outlives a call
    /// is what it changes on the passed EDI object and on Functions.
    /// </summary>
    public class Leitura
    {
        /// <summary>
        /// pt-BR uses comma as the decimal separator and dot as the thousands separator. That is
        /// why fixed-width fields are joined with "," and delimited values have "." replaced by ","
        /// before parsing. Without the replace, "12.50" would parse as 1250.
        /// </summary>
        public static CultureInfo c_Info = new CultureInfo("pt-BR");


        /// <summary>
        /// Gathers incoming files for one EDI configuration into its inbox, parses every file whose
        /// name and extension fit the configured layout, and archives each file under
        /// read\year\month\day. Returns one EDIArquivo per file, or per order when RetornoPorPedido
        /// is set. Any unexpected error is logged, and whatever was gathered so far is returned,
        /// never an exception.
        /// </summary>
        public static List<EDIArquivo> RealizaLeitura(EDI edi)
        {
            // The result list is created outside the try. If the outer catch runs, control falls
            // through to the return, and the entries already built for files finished before the
            // failure are still handed back to the caller.
            List<EDIArquivo> listaArquivoRetorno = new List<EDIArquivo>();
            // This outer try only catches what escapes the per-file handling below, such as a
            // failure to create or list the inbox, or a failure in one of the gathering calls.
            // Per-file and per-line errors are caught further in and never reach it, so one bad
            // file does not end the run.
            try
            {
                // Inbox for this EDI. It is created on first use so the later GetFiles never fails
                // on a missing folder.
                string pathRecebe = Functions.pathFiles + "/" + edi.EDICod + "/envio";
                // Functions.pathFiles is joined to the EDI code with forward slashes. Windows file
                // APIs accept these alongside backslashes. The same root and code are reused for
                // the dated read folder in the finally block, so inbox and archive always sit side
                // by side under the EDI code.
                if (!Directory.Exists(pathRecebe))
                    Directory.CreateDirectory(pathRecebe);

                // Transmission type 1 reads from a configured folder, 2 from FTP, and 3 from a web
                // service. More than one branch never runs for the same value.
                if (edi.TipoTransmissao == 1)
                {
                    // CaminhoTransmissao is used directly as a folder path. When it does not
                    // exist, the failure is only logged, and the run still goes on to read
                    // whatever is already waiting in the inbox from earlier runs.
                    DirectoryInfo diretoryTransmissao = new DirectoryInfo(edi.CaminhoTransmissao);
                    if (diretoryTransmissao.Exists)
                    {
                        // GetFiles without a pattern lists only the top level of the folder, so
                        // files kept in subfolders are never gathered. Each listed file is either
                        // taken into the inbox or recorded as wrongly named, never both in the
                        // same pass.
                        foreach (var file in diretoryTransmissao.GetFiles())
                        {
                            // With no prefix configured every file is taken. Otherwise the name
                            // must start with the prefix, compared after trimming and ignoring
                            // case.
                            if (String.IsNullOrEmpty(edi.InicialArquivoPedido) || file.Name.Trim().ToUpper().StartsWith(edi.InicialArquivoPedido.Trim().ToUpper()))
                            {
                                // The inbox copy keeps the source name unchanged. The time prefix
                                // that keeps same-named files apart is only added later, when the
                                // file is archived after reading. Two source files with one name
                                // cannot both wait in the inbox, because the second replaces the
                                // first here.
                                string pathMove = Path.Combine(pathRecebe, file.Name);
                                // CopyTo and MoveTo without overwrite throw when the target
                                // exists, so a stale copy left from an earlier run is removed
                                // first.
                                if (File.Exists(pathMove))
                                    File.Delete(pathMove);

                                // In copy mode the source file stays in the transmission folder
                                // and is copied again on every run.
                                if (edi.TipoLeituraArquivo == Entity.Enumerators.EDITipoLeituraArquivo.Copia)
                                    file.CopyTo(pathMove);
                                else
                                    file.MoveTo(pathMove);

                                // A file that now matches the prefix is taken off the list of
                                // wrongly named files.
                                if (Functions.arrNomenclaturaInconsistente.Contains(file.Name))
                                    Functions.arrNomenclaturaInconsistente.Remove(file.Name);
                            }
                            else
                            {
                                // Names not matching the prefix are recorded on every run in which
                                // they are still present.
                                Functions.arrNomenclaturaInconsistente.Add(file.Name);
                            }
                        }
                    }
                    else
                    {
                        // No FileInfo is passed to the log here, because the failure belongs to
                        // the configuration rather than to any one file. The EDI code is still
                        // passed, so the entry can be tied to this configuration.
                        Functions.SaveException("Diretório configurado inexistente.", "RealizaLeitura", null, edi.EDICod);
                    }
                }
                // These are plain ifs rather than else-if, but TipoTransmissao holds a single
                // value, so at most one gathering branch runs. GetFTPFiles receives the
                // configuration and the inbox path. Files already in the inbox are read whatever
                // that call does.
                if (edi.TipoTransmissao == 2)
                {
                    Functions.GetFTPFiles(edi, pathRecebe);
                }
                // Stays empty for every transmission type except the web-service branch for layout
                // 40. While it is empty, no marker file is made, and the loop below treats every
                // file in the same way.
                List<Pedido> pedidosJson = new List<Pedido>();
                if (edi.TipoTransmissao == 3)
                {
                    // Only layouts 33 and 40 have web-service fetchers. Layout 33 drops files into
                    // the inbox, while layout 40 returns orders directly.
                    if (edi.EDILayoutCod == 33)
                        Functions.GetWSFileNortadex(edi, true, pathRecebe);

                    // Layout 40 results come back as Pedido objects rather than as files. They
                    // skip line parsing entirely and reach the output through the marker file
                    // created below, which gives them a file name and an archive path.
                    if (edi.EDILayoutCod == 40)
                        pedidosJson = Functions.GetAPIFilesFidelize(edi, pathRecebe);
                }

                // A DirectoryInfo only queries the folder when GetFiles is called on it. The file
                // list used by the loop is therefore taken at the loop itself, after every
                // gathering branch above has run and after the marker exists.
                DirectoryInfo directoryInfoReceber = new DirectoryInfo(pathRecebe);
                // The marker name is the current time formatted as four-digit year, month, day,
                // hour and seconds, with no minutes part, followed by ".txt". For a time of
                // 14:05:09 the name is the eight date digits followed by "1409.txt". The loop
                // below finds the marker by comparing file names with this exact string.
                string arquivoPedidosJson = DateTime.Now.ToString("yyyyMMddHHss") + ".txt";
                // With no web-service orders, nothing is created and the name above is never used.
                // The loop then sees only gathered files.
                if (pedidosJson.Count > 0)
                {
                    // Creates an empty marker file so the loop below has a file to attach the
                    // web-service orders to. The handle is closed at once, so the file can later
                    // be moved.
                    using (System.IO.FileStream f = System.IO.File.Create(Path.Combine(pathRecebe, arquivoPedidosJson)))
                    {
                        // Web-service orders are returned one per entry, not grouped per file.
                        edi.RetornoPorPedido = true;
                        // Setting RetornoPorPedido above changes the caller's EDI object itself.
                        // Every file read later in this call is then split into one return entry
                        // per order, not only the marker, and the flag is still set when the
                        // method returns.
                        directoryInfoReceber = new DirectoryInfo(pathRecebe);
                    }
                }

                // Counts the inbox at this moment. The count includes the marker and any ZIP
                // archive not yet extracted.
                var qtdFiles = directoryInfoReceber.GetFiles().Length;

                // Declared outside the loop, so a sharing violation caught on one file changes how
                // every later file in this same call is archived in the finally block.
                bool ocorreuErroDuranteLeitura = false;

                // GetFiles returns a snapshot. Files extracted from a ZIP during this loop are not
                // in it, so they are read on the next call. The ZIP itself is archived by this
                // pass.
                foreach (var fileInfo in directoryInfoReceber.GetFiles())
                {
                    // Declared outside the try so the per-file catch can close it. It is assigned
                    // rather than scoped in a using because layout 27 closes and reopens it in the
                    // middle of the line loop, and the loop must keep reading from the new
                    // instance.
                    StreamReader reader = null;
                    // Holds the orders for this file only. Each parsing case appends headers here
                    // and attaches details to the last entry, pedidos[Count - 1]. The whole list,
                    // or its single orders, later becomes the Pedidos of the return entries.
                    List<Pedido> pedidos = new List<Pedido>();
                    // Collects messages from both the per-line catch and the per-file catch. The
                    // same list instance is handed to every return entry built for this file, so
                    // split entries all see every error of the file.
                    List<string> errosLeitura = new List<string>();

                    StringBuilder logListaPedidos = new StringBuilder();
                    // Order numbering and the parsing state below restart for every file. PedCod
                    // values are therefore unique only within one file.
                    long pedcod = 0;
                    // Holds the last order code seen by layout 49. Starting at 0 means the first
                    // line of a file whose code parses to a non-zero number always opens an order.
                    long codigoBTS = 0;
                    // Becomes TipoArqCod of the file's return entries. Every parsing case sets it
                    // to 1 as its first statement, so it stays 0 only when no non-blank line
                    // reached the switch.
                    long codigoTipo = 0;
                    // Starts at 1 and is incremented after every physical line, so it is 1 exactly
                    // when nothing was read.
                    int line = 1;
                    // Counts layout 15/25 observation lines per file, not per order.
                    int i_obsPool = 0;
                    // Layout 66 keeps the code from its type 0 line here for the type 1 lines that
                    // follow.
                    string clicnpjBuffer = "";
                    // Layout 27 carries the item from a type 2 line over to the type 3 lines that
                    // assign it to a distributor.
                    PedidoItem itemDistribuidora = null;
                    // Null until the first layout 27 type 2 line. It is then replaced by a new
                    // list for each product rather than cleared, so lists already attached to
                    // earlier items keep their contents.
                    List<PedidoItemDistribuidoraProduto> listaProdutoDistribuidora = null;

                    // The web-service orders are attached to the marker file only. The line++
                    // pushes the counter past 1 so a return entry is produced even though the
                    // empty marker file has no lines.
                    if (pedidosJson.Count > 0 && fileInfo.Name == arquivoPedidosJson)
                    {
                        // The assignment shares the web-service list instead of copying it. The
                        // empty marker has no lines of its own, so these orders are the whole
                        // result for that file.
                        pedidos = pedidosJson;
                        // Layout 40 is not among the layouts the filter below accepts, so the
                        // marker is never opened. codigoTipo and the line counter are set here
                        // because no parsing case will set them for this file.
                        codigoTipo = 1;
                        line++;
                    }

                    // Covers ZIP handling, the layout filter and the whole line loop. The finally
                    // block below archives the file and builds its return entries however this
                    // block ends.
                    try
                    {
                        #region Identifica Compactados
                        // ZIP errors are caught on their own, so a damaged archive still goes on
                        // to the filter and is archived like any other file. Only layout 21, which
                        // accepts every name, would then open a .zip file as text and parse its
                        // bytes as lines.
                        try
                        {
                            // The upper-cased comparison treats .zip, .Zip and .ZIP alike. A ZIP
                            // with another extension is not extracted.
                            if (fileInfo.Extension.ToUpper().Equals(".ZIP"))
                            {
                                // The using disposes the archive before the finally block moves
                                // the file, so the archive is not held open by this process when
                                // it is archived.
                                using (ZipFile zip = ZipFile.Read(fileInfo.FullName))
                                {
                                    foreach (ZipEntry eFile in zip)
                                    {
                                        // Entries that would resolve outside the inbox are logged
                                        // and skipped. Extraction of the rest goes on.
                                        if (!EntradaDentroDoDiretorio(fileInfo.Directory.FullName, eFile.FileName))
                                        {
                                            Functions.SaveException("Entrada ignorada: '" + eFile.FileName + "'", "Erro ao extrar arquivo .ZIP", fileInfo, edi.EDICod);
                                            continue;
                                        }
                                        // Extracted files replace any file of the same name
                                        // already waiting in the inbox.
                                        eFile.Extract(fileInfo.Directory.FullName, ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }
                            }
                        }
                        catch (Exception e) { Functions.SaveException(e.Message, "Erro ao extrar arquivo .ZIP", fileInfo, edi.EDICod); }
                        #endregion

                        // Decides by layout code plus extension or name prefix whether the file is
                        // parsed at all. Anything that fails here is archived untouched with no
                        // orders. Layout 21 accepts every file. Layouts 14 and 15/25 are told
                        // apart by the "OLPED" prefix. A file name shorter than five characters
                        // makes Substring(0, 5) throw, which the outer catch logs, and the file is
                        // still archived.
                        if ((edi.EDILayoutCod == 1 && fileInfo.Extension.ToUpper().Equals(".TXT") && fileInfo.Name.ToUpper().StartsWith("PEDEMS")) ||
                            ((edi.EDILayoutCod == 2 || edi.EDILayoutCod == 43) && (fileInfo.Extension.ToUpper().Equals(".PED") || fileInfo.Extension.ToUpper().Equals(".TXT"))) ||
                            (edi.EDILayoutCod == 3 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 4 && fileInfo.Extension.ToUpper().Equals(".TXT") && fileInfo.Name.ToUpper().StartsWith("PEDIDO_")) ||
                            (edi.EDILayoutCod == 5 && (fileInfo.Extension.ToUpper().Equals(".PED") || fileInfo.Extension.ToUpper().Equals(".TXT"))) ||
                            (edi.EDILayoutCod == 6 && fileInfo.Extension.ToUpper().Equals(".PED") && fileInfo.Name.ToUpper().StartsWith("PEDIDO_")) ||
                            (edi.EDILayoutCod == 7 && (fileInfo.Extension.ToUpper().Equals(".PED") || fileInfo.Extension.ToUpper().Equals(".TXT"))) ||
                            ((edi.EDILayoutCod == 8 || edi.EDILayoutCod == 33) && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 9 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 13 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))) ||
                            ((edi.EDILayoutCod == 14 && ((fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED")) && fileInfo.Name.Substring(0, 5).ToUpper() != "OLPED"))) ||
                            ((edi.EDILayoutCod == 15 || edi.EDILayoutCod == 25) && (fileInfo.Extension.ToUpper().Equals(".TXT") && fileInfo.Name.Substring(0, 5).ToUpper() == "OLPED")) ||
                            ((edi.EDILayoutCod == 16 || edi.EDILayoutCod == 20 || edi.EDILayoutCod == 23 || edi.EDILayoutCod == 28 || edi.EDILayoutCod == 46 || edi.EDILayoutCod == 58) && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED") || fileInfo.Name.ToUpper().Contains("PHARMALINK"))) ||
                            (edi.EDILayoutCod == 17 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            edi.EDILayoutCod == 21 ||
                            (edi.EDILayoutCod == 22 && (fileInfo.Extension.ToUpper().Equals(".NOT") || fileInfo.Extension.ToUpper().Equals(".TXT"))) ||
                            ((edi.EDILayoutCod == 26 || edi.EDILayoutCod == 65) && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            ((edi.EDILayoutCod == 27 || edi.EDILayoutCod == 59) && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            (edi.EDILayoutCod == 31 && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            (edi.EDILayoutCod == 32 && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            (edi.EDILayoutCod == 35 && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            (edi.EDILayoutCod == 37 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 38 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 39 && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            ((edi.EDILayoutCod == 42 || edi.EDILayoutCod == 67 || edi.EDILayoutCod == 71) && (fileInfo.Extension.ToUpper().Equals(".TXT") && fileInfo.Name.ToUpper().StartsWith("PED"))) ||
                            (edi.EDILayoutCod == 45 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))) ||
                            (edi.EDILayoutCod == 47 && fileInfo.Extension.ToUpper().Equals(".RMP")) ||
                            (edi.EDILayoutCod == 49 && fileInfo.Extension.ToUpper().StartsWith(".P")) ||
                            (edi.EDILayoutCod == 50 && fileInfo.Name.ToUpper().StartsWith("PEDIDO")) ||
                            (edi.EDILayoutCod == 51 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))) ||
                            (edi.EDILayoutCod == 52 && fileInfo.Extension.ToUpper().Equals(".PED")) ||
                            (edi.EDILayoutCod == 54 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 55 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 57 && fileInfo.Extension.ToUpper().Equals(".NFS")) ||
                            (edi.EDILayoutCod == 62 && fileInfo.Extension.ToUpper().Equals(".CSV")) ||
                            (edi.EDILayoutCod == 63 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))) ||
                            (edi.EDILayoutCod == 64 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 66 && fileInfo.Extension.ToUpper().Equals(".TXT")) ||
                            (edi.EDILayoutCod == 69 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))) ||
                            (edi.EDILayoutCod == 70 && (fileInfo.Extension.ToUpper().Equals(".TXT") || fileInfo.Extension.ToUpper().Equals(".PED"))))

                        {
                            // Opened only when the filter passes. OpenText decodes the file as
                            // UTF-8, with byte-order-mark detection, so every Substring position
                            // below counts decoded characters rather than raw bytes.
                            reader = fileInfo.OpenText();
                            // Priming read: the loop tests the current line, handles it, then
                            // reads the next line at the bottom. Layout 27 also writes this
                            // variable while scanning and reopening, so the loop always continues
                            // from whatever line it holds afterwards.
                            string line_ = reader.ReadLine();

                            // Ends at end of file. If layout 27 swaps the reader, the loop carries
                            // on reading from the new reader.
                            while (line_ != null)
                            {
                                // Blank lines are skipped but still counted, so logged line
                                // numbers match the file.
                                if (!line_.Trim().Equals(""))
                                {
                                    try
                                    {
                                        // EDILayoutCod does not change during a run, so every line
                                        // of every file goes to the same case. State that must
                                        // survive from one line to the next lives in the per-file
                                        // locals declared above the try, never inside a case.
                                        switch (edi.EDILayoutCod)
                                        {
                                            #region Layout 1
                                            case 1:
                                                {
                                                    // Layout 1 records are typed by their first
                                                    // character: 1 starts an order, 4 sets payment
                                                    // codes, and 2 adds an item. Detail lines before any
                                                    // header are ignored through the Count check.
                                                    codigoTipo = 1;
                                                    // TryParse writes 0 to its out argument when it
                                                    // fails, replacing the -1. A first character that is
                                                    // not a digit therefore gives type 0. No branch of
                                                    // this layout handles 0, so such a line is ignored
                                                    // and no error is logged.
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        // Numbering starts at 1 for the first header of each
                                                        // file.
                                                        pedcod = ++pedcod;


                                                        // pedcod = ++pedcod increments once and stores the
                                                        // new value, so the first header of a file gets 1,
                                                        // the second 2, and so on.
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The 15 characters at 1..15 are kept untrimmed, so
                                                        // any padding in the field stays in the stored CNPJ.
                                                        objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        // The EDI order code at 16..27 is trimmed, unlike
                                                        // the CNPJ. Characters 28..42 of the header are not
                                                        // read.
                                                        objPedido.PedCodEDI = line_.Substring(16, 12).Trim();
                                                        // The client order code at 43..57 needs a header of
                                                        // at least 58 characters. A shorter header throws
                                                        // here, and the order is never added.
                                                        objPedido.PedCodCliente = line_.Substring(43, 15).Trim();


                                                        // The condition-code field at 58..60 is read only
                                                        // for line lengths 62 or more than 67, where those
                                                        // three characters exist.
                                                        if (line_.Length == 62 || line_.Length > 67)
                                                            objPedido.CPCodBI = line_.Substring(58, 3);



                                                        // The order is added only after every field above
                                                        // was read. A header that throws leaves no order, so
                                                        // the item and payment lines after it attach to the
                                                        // previous order of the file, or are dropped if
                                                        // there is none.
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 4 && pedidos.Count > 0)
                                                    {
                                                        // Type 4 lines change the most recent order. The
                                                        // Count check drops them when they come before any
                                                        // header.
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        long intLong = 0;
                                                        // Five characters at 1..5 parse as a long, so
                                                        // leading zeros vanish: "00012" is stored as "12".
                                                        long.TryParse(line_.Substring(1, 5), out intLong);
                                                        // A type 4 line overrides the code taken from the
                                                        // header. Non-numeric content becomes "0", because
                                                        // TryParse leaves zero.
                                                        objPedido.CPCodBI = intLong.ToString();
                                                        // intLong is reused, and TryParse always writes its
                                                        // out argument. A failure here therefore gives 0,
                                                        // not the value left from the first field. Thirty
                                                        // digits whose value exceeds the long range also
                                                        // fail and are stored as "0".
                                                        long.TryParse(line_.Substring(6, 30), out intLong);
                                                        objPedido.CPCodBI2 = intLong.ToString();
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        // The item list is created on the first item only.
                                                        // An order whose header had no item lines keeps
                                                        // Itens as null rather than an empty list, which
                                                        // later code must allow for.
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The EAN is the 13 characters at 13..25, untrimmed.
                                                        objPedidoItem.ProdEAN = line_.Substring(13, 13);

                                                        int qtd = 0;
                                                        // Quantity is 5 digits at 26..30. Blank or
                                                        // non-numeric text leaves 0, and the item is still
                                                        // added with that quantity.
                                                        int.TryParse(line_.Substring(26, 5), out qtd);

                                                        string qtdString = line_.Substring(31, 5);

                                                        decimal desconto = 0;
                                                        // Discount is five digits with two implied decimals:
                                                        // "01250" becomes "012,50", that is 12.50.
                                                        // Unparseable text leaves 0.
                                                        decimal.TryParse(line_.Substring(31, 3) + "," + line_.Substring(34, 2), NumberStyles.Any, c_Info, out desconto);
                                                        // The item line must reach position 35 for the
                                                        // discount. A shorter line throws before the Add
                                                        // below, and that product is lost for the order.
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 2 e 43
                                            case 2:
                                            case 43:
                                                {
                                                    // Layouts 2 and 43 carry the record type at
                                                    // positions 4..5. The same 14 characters fill both
                                                    // CNPJ and client code, and the same field fills
                                                    // both order codes.
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Positions 0..3 are not read. A record type that
                                                    // fails to parse gives 0, and the line is ignored.
                                                    int.TryParse(line_.Substring(4, 2), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The same untrimmed 14 characters at 6..19 fill
                                                        // both the CNPJ and the client code, so any padding
                                                        // appears in both fields.
                                                        objPedido.CliCNPJ = line_.Substring(6, 14);
                                                        objPedido.CliCodBI = line_.Substring(6, 14);
                                                        // The EDI and client order codes are both the
                                                        // trimmed 10 characters at 32..41. Position 42 is
                                                        // skipped before the payment code.
                                                        objPedido.PedCodEDI = line_.Substring(32, 10).Trim();
                                                        objPedido.PedCodCliente = line_.Substring(32, 10).Trim();
                                                        // The 3-character payment code at 43..45 needs a
                                                        // header of at least 46 characters. A shorter header
                                                        // throws here after the fields above were set, and
                                                        // the order is not added.
                                                        objPedido.CPCodBI = line_.Substring(43, 3);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The 13-character EAN at 6..18 fills both product
                                                        // fields.
                                                        objPedidoItem.ProdEAN = line_.Substring(6, 13);
                                                        objPedidoItem.ProdCodBI = line_.Substring(6, 13);
                                                        // Quantity comes from 4 digits at 32..35. An item
                                                        // line shorter than 36 characters throws at that
                                                        // read, and the product is lost.
                                                        int qtd = 0;
                                                        // Layout 2/43 items carry no discount, so it is
                                                        // always 0.
                                                        int.TryParse(line_.Substring(32, 4), out qtd);
                                                        decimal desconto = 0;
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 3
                                            case 3:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Layout 3 uses a two-digit record type, and item
                                                    // lines are type 5.
                                                    int.TryParse(line_.Substring(0, 2), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ at 5..18. Positions 2..4 of the header are
                                                        // not read, and the order starts with no codes until
                                                        // its type 2 line arrives.
                                                        objPedido.CliCNPJ = line_.Substring(5, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        // Order code and payment code lines write to the
                                                        // latest order, as its type 5 items do.
                                                        pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(5, 10).Trim();
                                                        // The client code at 25..39 needs a type 2 line of
                                                        // at least 40 characters. If the line is shorter,
                                                        // PedCodEDI above is already set when the exception
                                                        // is logged, so the order keeps that code alone.
                                                        pedidos[pedidos.Count - 1].PedCodCliente = line_.Substring(25, 15).Trim();
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        int intLinha03 = 0;
                                                        // The subtype is the two characters at 2..3. Other
                                                        // subtypes, and text that fails to parse, fall
                                                        // through the switch untouched.
                                                        int.TryParse(line_.Substring(2, 2), out intLinha03);
                                                        switch (intLinha03)
                                                        {
                                                            case 1:
                                                                break;
                                                            case 2:
                                                                break;
                                                            case 3:
                                                                // Only subtype 3 of a type 3 line carries the
                                                                // payment code. Subtypes 1 and 2 are accepted and
                                                                // ignored.
                                                                pedidos[pedidos.Count - 1].CPCodBI = line_.Substring(4, 4);
                                                                break;
                                                        }
                                                    }
                                                    else if (intLinha == 5 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 2..14. The quantity field is ten digits at
                                                        // 41..50, so a value above 2147483647 fails to parse
                                                        // as an int and is stored as 0.
                                                        objPedidoItem.ProdEAN = line_.Substring(2, 13);


                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(41, 10), out qtd);
                                                        decimal desconto = 0;
                                                        // Discount is "ddd" at 55..57 plus "dd" at 58..59,
                                                        // so "01005" becomes 10.05.
                                                        decimal.TryParse(line_.Substring(55, 3) + "," + line_.Substring(58, 2), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 4
                                            case 4:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ is 15 characters at 1..15, untrimmed.
                                                        objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        // The order code is up to 20 characters at 16..35,
                                                        // trimmed.
                                                        objPedido.PedCodEDI = line_.Substring(16, 20).Trim();
                                                        // The client's order code sits at 66..85, so a
                                                        // shorter header throws and the whole order is lost
                                                        // for this file.
                                                        objPedido.PedCodCliente = line_.Substring(66, 20).Trim();
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 21..33. Positions 1..20 of item lines are
                                                        // not read.
                                                        objPedidoItem.ProdEAN = line_.Substring(21, 13);


                                                        int qtd = 0;
                                                        // Quantity is 5 digits at 34..38. A failed parse
                                                        // leaves 0.
                                                        int.TryParse(line_.Substring(34, 5), out qtd);
                                                        decimal desconto = 0;
                                                        // Discount sits at 43..47 with two implied decimals,
                                                        // for example "00750" becomes 7.50.
                                                        decimal.TryParse(line_.Substring(43, 3) + "," + line_.Substring(46, 2), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;

                                                        // The payment code is taken from the first item line
                                                        // that supplies one. Blank at 48..50 falls back to
                                                        // 40 characters from 53. If the line is too short
                                                        // for that, the catch leaves the empty string, which
                                                        // is still stored.
                                                        if (string.IsNullOrEmpty(objPedido.CPCodBI))
                                                        {
                                                            // Three characters at 48..50, trimmed. An item line
                                                            // shorter than 51 throws here, before the Add below,
                                                            // so that item is lost together with the code.
                                                            string texto = line_.Substring(48, 3).Trim();
                                                            if (string.IsNullOrEmpty(texto))
                                                            {
                                                                try
                                                                {
                                                                    // Forty characters at 53..92, stored untrimmed.
                                                                    texto = line_.Substring(53, 40);
                                                                }
                                                                catch (Exception)
                                                                {
                                                                }
                                                            }
                                                            // An empty result keeps CPCodBI empty, and
                                                            // IsNullOrEmpty treats it as unset, so the next item
                                                            // line of the same order tries again. Text at
                                                            // 48..50, or a full 40-character fallback, fixes the
                                                            // code for the rest of the order.
                                                            objPedido.CPCodBI = texto;
                                                        }

                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 5
                                            case 5:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Layout 5 uses two-digit record types. The header
                                                    // CNPJ sits at 180, so headers must be at least 194
                                                    // characters long.
                                                    int.TryParse(line_.Substring(0, 2), out intLinha);
                                                    // Type 01 opens an order, 02 supplies its payment
                                                    // code and 04 adds an item. Other types are ignored.
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedidov2 = new Pedido();
                                                        objPedidov2.PedCod = pedcod;
                                                        // A header shorter than 194 characters throws here,
                                                        // before the order code is read, and no order is
                                                        // added.
                                                        objPedidov2.CliCNPJ = line_.Substring(180, 14);
                                                        // The order code is 20 characters at 8..27, trimmed.
                                                        objPedidov2.PedCodEDI = line_.Substring(8, 20).Trim();
                                                        pedidos.Add(objPedidov2);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        // Only the first type 2 line of an order sets its
                                                        // payment code.
                                                        if (string.IsNullOrEmpty(objPedido.CPCodBI))
                                                        {
                                                            // Three characters at 2..4, trimmed. A blank field
                                                            // stores an empty string, which still counts as
                                                            // unset, so a later type 2 line can fill it.
                                                            string texto = line_.Substring(2, 3).Trim();
                                                            objPedido.CPCodBI = texto;
                                                        }
                                                    }
                                                    else if (intLinha == 4 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedidov2 = pedidos[pedidos.Count - 1];
                                                        if (objPedidov2.Itens == null)
                                                            objPedidov2.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItemv2 = new PedidoItem();
                                                        // EAN is 14 characters here, quantity is 13 digits
                                                        // from 99, and the discount is read from 235..239,
                                                        // so item lines must be at least 240 long.
                                                        objPedidoItemv2.ProdEAN = line_.Substring(17, 14);


                                                        int qtd = 0;
                                                        // Thirteen digits can hold values above the int
                                                        // range. Such a quantity fails to parse and is
                                                        // stored as 0.
                                                        int.TryParse(line_.Substring(99, 13), out qtd);

                                                        decimal valor = 0;
                                                        // For example "02000" at 235..239 becomes 20.00.
                                                        decimal.TryParse(line_.Substring(235, 3) + "," + line_.Substring(238, 2), NumberStyles.Any, c_Info, out valor);
                                                        objPedidoItemv2.Quantidade = qtd;
                                                        objPedidoItemv2.Desconto = valor;
                                                        objPedidov2.Itens.Add(objPedidoItemv2);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 6
                                            case 6:
                                                {
                                                    codigoTipo = 1;
                                                    // Semicolon-separated. Missing columns make the
                                                    // index throw and the line is logged.
                                                    string[] linhaColunas = line_.Split(new string[] { ";" }, StringSplitOptions.None);

                                                    int intLinha = -1;
                                                    // Column 0 holds the type, so "01" also parses as 1.
                                                    // A line with only one column throws at the first
                                                    // column index used below.
                                                    int.TryParse(linhaColunas[0], out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // Columns 1, 3, 4, 6 and 7 are used as given,
                                                        // untrimmed. Columns 2 and 5 are not read. A header
                                                        // with fewer than eight columns throws, and no order
                                                        // is added.
                                                        objPedido.CliCNPJ = linhaColunas[1];
                                                        objPedido.DistCNPJ = linhaColunas[3];
                                                        objPedido.CPCodBI = linhaColunas[4];
                                                        objPedido.PedCodCliente = linhaColunas[6];
                                                        objPedido.PedCodEDI = linhaColunas[7];
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // An item line needs five columns, because the price
                                                        // in column 4 is read even when
                                                        // PriorizarPrecoImportado is off. With only four,
                                                        // the exception comes after the discount is parsed,
                                                        // and the item is not added.
                                                        objPedidoItem.ProdEAN = linhaColunas[1];

                                                        int qtd = 0;
                                                        int.TryParse(linhaColunas[2], out qtd);
                                                        decimal desconto = 0;
                                                        // Dots become commas so "12.5" parses as 12.5 under
                                                        // pt-BR rather than as 125.
                                                        decimal.TryParse(linhaColunas[3].Replace(".", ","), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;

                                                        //Set o preco financeiro - caso venha do arquivo de Importação
                                                        decimal precoLiquido = 0;
                                                        // The same dot-to-comma replace as the discount, so
                                                        // "10.90" becomes 10.90. A value that fails to parse
                                                        // leaves 0, and no price is set.
                                                        decimal.TryParse(linhaColunas[4].Replace(".", ","), NumberStyles.Any, c_Info, out precoLiquido);
                                                        // The imported net price is used only when positive
                                                        // and the configuration prefers imported prices.
                                                        // Otherwise the item price is left unset.
                                                        if (precoLiquido > 0 && edi.PriorizarPrecoImportado)
                                                            objPedidoItem.PrecoFinalUn = precoLiquido;

                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 7 e 9
                                            case 7:
                                            case 9:
                                                {
                                                    // Layouts 7 and 9 share record types but differ in
                                                    // field widths, selected by the inner switches.
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Single-digit record types: 1 opens an order, 2
                                                    // sets the order code, 3 the payment code, 4 the
                                                    // client order code, and 7 adds an item.
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ at 1..14, untrimmed.
                                                        objPedido.CliCNPJ = line_.Substring(1, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {

                                                        switch (edi.EDILayoutCod)
                                                        {
                                                            case 7:
                                                                // Layout 7 keeps 15 characters at 2..16, spaces
                                                                // included.
                                                                pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(2, 15);
                                                                break;
                                                            case 9:
                                                                // Layout 9 order codes are 7 characters, while
                                                                // layout 7 codes are 15. Neither is trimmed.
                                                                pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(2, 7);
                                                                break;
                                                        }
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        int intLinha03 = 0;
                                                        // The subtype is the single character at 1.
                                                        int.TryParse(line_.Substring(1, 1), out intLinha03);
                                                        switch (intLinha03)
                                                        {
                                                            case 1:
                                                                break;
                                                            case 2:
                                                                break;
                                                            case 3:
                                                                // Four characters at 2..5, untrimmed, so a shorter
                                                                // code keeps its trailing spaces.
                                                                pedidos[pedidos.Count - 1].CPCodBI = line_.Substring(2, 4);
                                                                break;
                                                        }
                                                    }
                                                    else if (intLinha == 4 && pedidos.Count > 0)
                                                    {
                                                        switch (edi.EDILayoutCod)
                                                        {
                                                            case 7:
                                                                // Layout 9 has no client order code, so type 4 lines
                                                                // are ignored for it.
                                                                pedidos[pedidos.Count - 1].PedCodCliente = line_.Substring(1, 15);
                                                                break;
                                                        }
                                                    }
                                                    else if (intLinha == 7 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        int qtd = 0;
                                                        decimal desconto = 0;
                                                        // The EAN at 1..13 is common to both layouts. Only
                                                        // the quantity and discount positions differ.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 13);
                                                        switch (edi.EDILayoutCod)
                                                        {
                                                            case 7:
                                                                int.TryParse(line_.Substring(14, 8), out qtd);
                                                                // Layout 7: quantity is 8 digits, and the discount
                                                                // is "dd,dd" at 31..34, for example "0525" becomes
                                                                // 5.25. Layout 9 below uses 4 digits and positions
                                                                // 27..30.
                                                                decimal.TryParse(line_.Substring(31, 2) + "," + line_.Substring(33, 2), NumberStyles.Any, c_Info, out desconto);
                                                                break;
                                                            case 9:
                                                                // Layout 9 reads quantity as 4 digits at 14..17. Its
                                                                // discount "0350" at 27..30 becomes 3.50.
                                                                int.TryParse(line_.Substring(14, 4), out qtd);
                                                                decimal.TryParse(line_.Substring(27, 2) + "," + line_.Substring(29, 2), NumberStyles.Any, c_Info, out desconto);
                                                                break;
                                                        }
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 8 e 33
                                            case 8:
                                            case 33:
                                                {
                                                    codigoTipo = 1;
                                                    // Pipe-separated with no record types. Every line is
                                                    // an item, and consecutive lines with the same
                                                    // column 1 belong to one order. A code repeated
                                                    // after a different one starts a new order.
                                                    string[] linhaColunas = line_.Split(new string[] { "|" }, StringSplitOptions.None);
                                                    // objPedido ends up as either the last order, when
                                                    // its code matches, or a new order created below.
                                                    // criouNovo records which of the two applies.
                                                    Pedido objPedido = null;
                                                    bool criouNovo = false;
                                                    // On the first line of a file there is no previous
                                                    // order to match, so one is created.
                                                    if (pedidos.Count == 0)
                                                    {
                                                        criouNovo = true;
                                                    }
                                                    else
                                                    {
                                                        // Only the last order is compared. The match is
                                                        // ordinal and exact, so "123" and "123 " open
                                                        // separate orders. A line without any pipe has a
                                                        // single column and throws here.
                                                        if (linhaColunas[1] == pedidos[pedidos.Count - 1].PedCodEDI)
                                                        {
                                                            objPedido = pedidos[pedidos.Count - 1];
                                                        }
                                                        else
                                                        {
                                                            criouNovo = true;
                                                        }
                                                    }

                                                    if (criouNovo)
                                                    {
                                                        objPedido = new Pedido();
                                                        // PedCod is taken before the increment, so in this
                                                        // layout numbering starts at 0.
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.PedCodEDI = linhaColunas[1];
                                                        // Columns 3 and 4 are the client CNPJ and client
                                                        // code. Columns 2, 7 and 10 are never read.
                                                        objPedido.CliCNPJ = linhaColunas[3];
                                                        objPedido.CliCodBI = linhaColunas[4];

                                                        long opLogist = 0;
                                                        // Examples: "0" or "ABC" leave no operator, while
                                                        // "00015" is stored as "00015", zeros included.
                                                        long.TryParse(linhaColunas[5], out opLogist);
                                                        // The logistics operator is kept only when column 5
                                                        // is a positive number, and then as the original
                                                        // text.
                                                        if (opLogist > 0)
                                                            objPedido.OpLogistCodBI = linhaColunas[5];

                                                        // More than 11 columns means index 11 exists.
                                                        // Shorter lines leave the distributor unset.
                                                        if (linhaColunas.Length > 11)
                                                        {
                                                            // Column 11 holds a semicolon list of distributor
                                                            // CNPJs, and the first non-empty one becomes the
                                                            // order's distributor. The literal "<Cr> <Lf>" text
                                                            // is removed before splitting.
                                                            var cnpjs = linhaColunas[11].Replace("<Cr> <Lf>", "").Split(new string[] { ";" }, StringSplitOptions.None);
                                                            // Empty parts from doubled or trailing semicolons
                                                            // are passed over. If every part is empty, DistCNPJ
                                                            // stays unset.
                                                            foreach (var cnpj in cnpjs)
                                                            {
                                                                if (!string.IsNullOrEmpty(cnpj))
                                                                {
                                                                    objPedido.DistCNPJ = cnpj;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        // Reached only after columns 1 to 5 were read. If
                                                        // one of them was missing, the line threw before
                                                        // this point, so the counter does not move and no
                                                        // order is added.
                                                        pedcod = ++pedcod;
                                                        // The order is added before its item is parsed. If
                                                        // the long.Parse below throws, the order stays in
                                                        // the list without that item.
                                                        pedidos.Add(objPedido);
                                                    }

                                                    if (objPedido != null)
                                                    {
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();

                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN from column 8. A line with fewer than ten
                                                        // columns throws at column 9, after its order may
                                                        // already have been added.
                                                        objPedidoItem.ProdEAN = linhaColunas[8];
                                                        int intQ = 0;
                                                        // Column 9 has the literal "<Cr> <Lf>" text removed
                                                        // before parsing, as column 11 does above.
                                                        int.TryParse(linhaColunas[9].Replace("<Cr> <Lf>", ""), out intQ);
                                                        objPedidoItem.Quantidade = intQ;
                                                        // Unlike the other fields, the EDI item code is
                                                        // parsed strictly. Non-numeric text throws and the
                                                        // line is logged.
                                                        objPedidoItem.PICodEDI = long.Parse(linhaColunas[6]);
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 10
                                            // Layouts 10, 11 and 12 have empty cases. None of them
                                            // is accepted by the file filter, so no file reaches
                                            // these cases.
                                            case 10:
                                                {
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 11
                                            case 11:
                                                {


                                                    break;
                                                }
                                            #endregion
                                            #region Layout 12
                                            case 12:
                                                {

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 13
                                            case 13:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Record types: 1 opens an order, 2 sets its codes,
                                                    // and 7 adds an item.
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // Layout 13 identifies the client by a 6-character
                                                        // code, not a CNPJ. Items carry an internal product
                                                        // code in place of an EAN.
                                                        objPedido.CliCodBI = line_.Substring(1, 6);
                                                        // The order has no CNPJ and no order code until its
                                                        // type 2 line arrives. A second type 2 line for the
                                                        // same order overwrites the codes.
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        // The same 7 characters serve as both EDI and client
                                                        // order code.
                                                        objPedido.PedCodEDI = line_.Substring(1, 7).Trim();
                                                        objPedido.PedCodCliente = line_.Substring(1, 7).Trim();
                                                    }
                                                    else if (intLinha == 7 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The product code is 10 characters at 1..10,
                                                        // untrimmed. No EAN is set for this layout.
                                                        objPedidoItem.ProdCodBI = line_.Substring(1, 10);

                                                        int qtdInt = 0;
                                                        // Quantity is 5 digits at 11..15.
                                                        int.TryParse(line_.Substring(11, 5), out qtdInt);
                                                        objPedidoItem.Quantidade = qtdInt;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 14
                                            case 14:
                                                {
                                                    codigoTipo = 1;
                                                    // Layout 14 has two-character record types "01",
                                                    // "02" and "04". Headers always create the item list
                                                    // up front.
                                                    string inicial01 = line_.Substring(0, 2);
                                                    switch (inicial01)
                                                    {
                                                        case "01":
                                                            {
                                                                // In this layout PedCod is never set and pedcod is
                                                                // not incremented, so every order keeps PedCod at
                                                                // its default value. The order is added before its
                                                                // fields are read, so a short header still leaves an
                                                                // order holding whatever fields were reached before
                                                                // the throw.
                                                                pedidos.Add(new Pedido { Itens = new List<PedidoItem>() });
                                                                Pedido objPedido = pedidos[pedidos.Count - 1];
                                                                // Header CNPJs are read at 166 and 208, so headers
                                                                // must be at least 222 characters long.
                                                                objPedido.CliCNPJ = line_.Substring(208, 14);
                                                                // PedCodEDI keeps 20 untrimmed characters at 8..27.
                                                                objPedido.PedCodEDI = line_.Substring(8, 20);
                                                                objPedido.DistCNPJ = line_.Substring(166, 14);
                                                                break;
                                                            }
                                                        case "02":
                                                            {
                                                                if (pedidos.Count > 0)
                                                                {
                                                                    Pedido objPedido = pedidos[pedidos.Count - 1];
                                                                    // Two characters at 2..3. Each later "02" line
                                                                    // overwrites the value.
                                                                    objPedido.CPCodBI = line_.Substring(2, 2);
                                                                }
                                                                break;
                                                            }
                                                        case "04":
                                                            {
                                                                if (pedidos.Count > 0)
                                                                {
                                                                    Pedido objPedido = pedidos[pedidos.Count - 1];
                                                                    PedidoItem objPedidoItem = new PedidoItem();
                                                                    // The EAN is 14 characters at 17..30.
                                                                    objPedidoItem.ProdEAN = line_.Substring(17, 14);
                                                                    // The quantity has two implied decimals and is cut
                                                                    // by integer division: "000000000000250" gives 2,
                                                                    // not 2.5. int.Parse throws on blanks or on values
                                                                    // beyond int range, losing the item line.
                                                                    objPedidoItem.Quantidade = int.Parse(line_.Substring(99, 15)) / 100;
                                                                    try
                                                                    {
                                                                        // Discount and price have two implied decimals, for
                                                                        // example "01250" gives 12.50. A failed parse leaves
                                                                        // the default silently, unlike the quantity above.
                                                                        objPedidoItem.Desconto = decimal.Parse(line_.Substring(235, 5)) / 100;
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    try
                                                                    {
                                                                        // Like the discount above, decimal.Parse here uses
                                                                        // the current culture rather than c_Info. Plain
                                                                        // digit strings parse the same either way:
                                                                        // "000000000012345" becomes 123.45.
                                                                        objPedidoItem.PrecoFinalUn = decimal.Parse(line_.Substring(197, 15)) / 100;
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    // The item is added even when discount or price
                                                                    // failed, but not when the quantity failed.
                                                                    objPedido.Itens.Add(objPedidoItem);
                                                                }
                                                                break;
                                                            }

                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 15 e 25
                                            case 15:
                                            case 25:
                                                {
                                                    codigoTipo = 1;
                                                    // Starts as the last order of the file, so every
                                                    // line type except "00" and "08" writes into it.
                                                    Pedido objPedidoReturn = null;
                                                    if (pedidos.Count > 0)
                                                    {
                                                        objPedidoReturn = pedidos[pedidos.Count - 1];
                                                    }
                                                    // Semicolon-separated with a two-character type in
                                                    // column 0. The current order is always the last one
                                                    // in the list.
                                                    var colunas = line_.Split(';');
                                                    long itemPorQuantidade = 0;
                                                    decimal valorReferente = 0;
                                                    // Column 0 is matched as exact text. "1" without its
                                                    // leading zero, or any other value, is ignored.
                                                    switch (colunas[0])
                                                    {
                                                        case "00":
                                                            {
                                                                // "00" opens an order and holds the distributor
                                                                // CNPJ. Layout 25 marks every order it opens as a
                                                                // mirror (Espelho).
                                                                pedidos.Add(new Pedido { Itens = new List<PedidoItem>() });
                                                                objPedidoReturn = pedidos[pedidos.Count - 1];
                                                                if (edi.EDILayoutCod == 25)
                                                                    objPedidoReturn.Espelho = true;
                                                                // DistCNPJ is column 1 as given. An "00" line
                                                                // without a second column throws here after the
                                                                // empty order was already added.
                                                                objPedidoReturn.DistCNPJ = colunas[1];
                                                                break;
                                                            }
                                                        case "08":
                                                            // "08" starts a further order for the same
                                                            // distributor only when the current one already has
                                                            // items. Otherwise it just replaces the client CNPJ
                                                            // of the current order.
                                                            if (objPedidoReturn != null && objPedidoReturn.Itens.Count > 0)
                                                            {
                                                                // Example: 00, 08, 02, 08, 02 gives two orders for
                                                                // one distributor, while 00, 08, 08, 02 gives one
                                                                // order whose client CNPJ comes from the second 08.
                                                                // An "08" before any "00" is ignored.
                                                                var dist = objPedidoReturn.DistCNPJ;
                                                                pedidos.Add(new Pedido { Itens = new List<PedidoItem>() });
                                                                objPedidoReturn = pedidos[pedidos.Count - 1];
                                                                if (edi.EDILayoutCod == 25)
                                                                    objPedidoReturn.Espelho = true;
                                                                objPedidoReturn.DistCNPJ = dist;
                                                            }
                                                            if (objPedidoReturn != null)
                                                                objPedidoReturn.CliCNPJ = colunas[1];
                                                            break;
                                                        case "01":
                                                            {
                                                                if (objPedidoReturn != null)
                                                                {
                                                                    // Column 1 overwrites any client CNPJ set by an "08"
                                                                    // line. Reading column 5 needs six columns, and a
                                                                    // shorter line throws after the earlier fields were
                                                                    // set.
                                                                    objPedidoReturn.CliCNPJ = colunas[1];
                                                                    objPedidoReturn.PedCodEDI = colunas[2];
                                                                    objPedidoReturn.CPCodBI = colunas[4];
                                                                    objPedidoReturn.PedCodCliente = colunas[5];

                                                                    // Mirror orders take the NF-e key from column 7 and
                                                                    // keep the date only when present. Normal orders use
                                                                    // column 7 as the logistics operator when it exists.
                                                                    if (objPedidoReturn.Espelho)
                                                                    {
                                                                        // Mirror orders need eight columns here. Normal
                                                                        // orders test the length before reading column 7.
                                                                        objPedidoReturn.ChaveNFe = colunas[7];
                                                                        if (!string.IsNullOrEmpty(colunas[3]))
                                                                            objPedidoReturn.DataPedido = colunas[3];
                                                                    }
                                                                    else
                                                                    {
                                                                        if (colunas.Length > 7)
                                                                            objPedidoReturn.OpLogistCodBI = colunas[7];
                                                                    }
                                                                }
                                                                break;
                                                            }
                                                        case "02":
                                                            {
                                                                if (objPedidoReturn != null)
                                                                {
                                                                    PedidoItem objPedidoItem = new PedidoItem();
                                                                    objPedidoItem.ProdEAN = colunas[4];
                                                                    long.TryParse(colunas[5], out itemPorQuantidade);
                                                                    // The long is narrowed to int without a range check.
                                                                    // In C#'s default unchecked context, 3000000000
                                                                    // wraps to -1294967296 instead of throwing.
                                                                    objPedidoItem.Quantidade = (int)itemPorQuantidade;
                                                                    // Column 6 is the discount percentage. Dots become
                                                                    // commas for pt-BR.
                                                                    decimal.TryParse(colunas[6].Replace(".", ","), NumberStyles.Any, c_Info, out valorReferente);
                                                                    // The parsed discount is stored as is, and the price
                                                                    // step below reuses the same value.
                                                                    objPedidoItem.Desconto = valorReferente;

                                                                    //Set o preco fabrica - caso venha do arquivo de Importação
                                                                    if (edi.PriorizarPrecoImportado)
                                                                    {
                                                                        decimal precoTabelaFab = 0;
                                                                        // Column 7 is read only while imported prices are
                                                                        // preferred. With that flag on, the line needs eight
                                                                        // columns.
                                                                        decimal.TryParse(colunas[7].Replace(".", ","), NumberStyles.Any, c_Info, out precoTabelaFab);
                                                                        if (precoTabelaFab > 0)
                                                                        {
                                                                            // A positive discount turns column 7 back into the
                                                                            // price before discount. For example 90.00 with a
                                                                            // discount of 10 gives 9000 / 90 = 100.00, rounded
                                                                            // to two places. A discount of exactly 100 divides
                                                                            // by zero, throws, and loses the item.
                                                                            if (valorReferente > 0)
                                                                                precoTabelaFab = Math.Round((precoTabelaFab * 100) / (100 - valorReferente), 2);

                                                                            // A zero or unparseable column 7 leaves PrecoFabrica
                                                                            // unset.
                                                                            objPedidoItem.PrecoFabrica = precoTabelaFab;
                                                                        }
                                                                    }

                                                                    //Nota Fiscal de Retorno
                                                                    if (objPedidoReturn.Espelho)
                                                                    {
                                                                        // Mirror items also read the invoiced quantity from
                                                                        // column 10, so those lines need at least 11
                                                                        // columns.
                                                                        int qtd = 0;
                                                                        int.TryParse(colunas[10], out qtd);
                                                                        objPedidoItem.QuantidadeFaturada = qtd;
                                                                    }
                                                                    objPedidoReturn.Itens.Add(objPedidoItem);
                                                                }
                                                                break;
                                                            }
                                                        case "10":
                                                            {
                                                                if (objPedidoReturn != null)
                                                                {
                                                                    // Observation lines with fewer than seven columns
                                                                    // are passed over without being counted.
                                                                    if (colunas.Length > 6)
                                                                    {
                                                                        // The first "10" line of the file is skipped. Each
                                                                        // later one overwrites the observation of the
                                                                        // current order.
                                                                        if (i_obsPool > 0)
                                                                            objPedidoReturn.PedObservacoes = colunas[6].Trim();
                                                                        i_obsPool++;
                                                                    }
                                                                }
                                                                break;
                                                            }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 16, 20, 23, 28, 46 e 58
                                            case 16:
                                            case 20:
                                            case 23:
                                            case 28:
                                            case 46:
                                            case 58:
                                                {
                                                    // Shared by six layouts with one record scheme. Only
                                                    // layout 23 differs, in where the fallback order
                                                    // code sits.
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Single-digit types: 1 opens an order, 2 sets codes
                                                    // and distributors, 3 the payment code, 4 the client
                                                    // order code, and 7 adds an item.
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ at 1..14, untrimmed.
                                                        objPedido.CliCNPJ = line_.Substring(1, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        // Seven characters at 2..8, trimmed, fill both order
                                                        // codes.
                                                        pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(2, 7).Trim();
                                                        pedidos[pedidos.Count - 1].PedCodCliente = line_.Substring(2, 7).Trim();
                                                        long intLong = 0;
                                                        // Example: "ABC    " trims to "ABC", fails to parse
                                                        // and gives 0, so a line longer than 30 takes 24..30
                                                        // instead. "0001234" parses to 1234 and is kept.
                                                        long.TryParse(pedidos[pedidos.Count - 1].PedCodEDI, out intLong);
                                                        // When the 7 characters at 2..8 are not a positive
                                                        // number, the order code is taken from 24..30, or
                                                        // from 23..30 for layout 23. The client order code
                                                        // keeps the first reading.
                                                        if (intLong == 0 && line_.Length > 30)
                                                        {
                                                            pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(24, 7);
                                                            if (edi.EDILayoutCod == 23)
                                                                pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(23, 8);
                                                        }
                                                        // The distributor at 10..23 needs a type 2 line of
                                                        // at least 24 characters. Shorter lines throw after
                                                        // the order codes were set.
                                                        pedidos[pedidos.Count - 1].DistCNPJ = line_.Substring(10, 14);
                                                        // Two distributor readings one character apart are
                                                        // both kept, starting at 10 and at 9.
                                                        pedidos[pedidos.Count - 1].DistCNPJ2 = line_.Substring(9, 14);
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        int intLinha03 = 0;
                                                        int.TryParse(line_.Substring(1, 1), out intLinha03);
                                                        switch (intLinha03)
                                                        {
                                                            case 1:
                                                                break;
                                                            case 2:
                                                                break;
                                                            case 3:
                                                                // Four characters at 2..5, untrimmed.
                                                                pedidos[pedidos.Count - 1].CPCodBI = line_.Substring(2, 4);
                                                                break;
                                                        }
                                                    }
                                                    else if (intLinha == 4 && pedidos.Count > 0)
                                                    {
                                                        // Replaces the client code from the type 2 line with
                                                        // 15 trimmed characters at 1..15.
                                                        pedidos[pedidos.Count - 1].PedCodCliente = line_.Substring(1, 15).Trim();
                                                    }
                                                    else if (intLinha == 7 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 1..13. Positions 18..26 are not read.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(14, 4), out qtd);
                                                        decimal desconto = 0;
                                                        // Quantity is 4 digits at 14, and the discount is
                                                        // "dd,dd" at 27..30, for example "1250" becomes
                                                        // 12.50.
                                                        decimal.TryParse(line_.Substring(27, 2) + "," + line_.Substring(29, 2), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 17
                                            case 17:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        Pedido objPedido = new Pedido();
                                                        // Same numbering as the other layouts: the first
                                                        // header of a file gets 1.
                                                        objPedido.PedCod = ++pedcod;
                                                        // CNPJ is 15 characters at 1..15.
                                                        objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        if (line_.Length > 80)
                                                            objPedido.CPCodBI = line_.Substring(66, 15);
                                                        // The order code is 20 untrimmed characters at
                                                        // 16..35. The payment code above is read only from
                                                        // headers longer than 80.
                                                        objPedido.PedCodEDI = line_.Substring(16, 20);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {

                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 21..33, and quantity as 5 digits at 34..38.
                                                        objPedidoItem.ProdEAN = line_.Substring(21, 13);

                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(34, 5), out qtd);
                                                        decimal desconto = 0;
                                                        // Discount is "ddd,dd" from 44..48, which leaves
                                                        // position 39..43 unread.
                                                        decimal.TryParse(line_.Substring(44, 3) + "," + line_.Substring(47, 2), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;

                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 21
                                            case 21:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Single-digit types: 1 opens an order and 2 adds an
                                                    // item.
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = ++pedcod;
                                                        // The 12 characters are stored untrimmed as both
                                                        // client and EDI order code.
                                                        objPedido.PedCodCliente = line_.Substring(7, 12);
                                                        objPedido.PedCodEDI = objPedido.PedCodCliente;
                                                        // The CNPJ at 54..67 needs a header of 68
                                                        // characters. The order is added only after it is
                                                        // read.
                                                        objPedido.CliCNPJ = line_.Substring(54, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 2..14 and quantity as 5 digits at 15..19.
                                                        // No discount or price is set.
                                                        objPedidoItem.ProdEAN = line_.Substring(2, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(15, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 22
                                            case 22:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        Pedido objPedido = new Pedido();
                                                        // Layout 22 files are always mirror orders.
                                                        objPedido.Espelho = true;
                                                        objPedido.PedCod = ++pedcod;
                                                        // Twelve characters at 16..27. IsNullOrWhiteSpace
                                                        // treats an all-space field as missing and falls
                                                        // back to 44..55.
                                                        objPedido.PedCodCliente = line_.Substring(16, 12);
                                                        if (string.IsNullOrWhiteSpace(objPedido.PedCodCliente))
                                                            objPedido.PedCodCliente = line_.Substring(44, 12);
                                                        objPedido.PedCodEDI = objPedido.PedCodCliente;
                                                        // Substring always returns 16 characters here, so
                                                        // this test never fails once the line is long
                                                        // enough. A line shorter than 44 throws instead.
                                                        if (!string.IsNullOrEmpty(line_.Substring(28, 16)))
                                                            objPedido.DataPedido = line_.Substring(28, 16);
                                                        // CNPJ is 15 characters at 1..15. The distributor is
                                                        // 14 characters at 58..71.
                                                        objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        objPedido.DistCNPJ = line_.Substring(58, 14);
                                                        // The NF-e key is 44 characters at 80..123, so
                                                        // headers need 124 characters. Shorter ones throw
                                                        // here, and the order is not added.
                                                        objPedido.ChaveNFe = line_.Substring(80, 44);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 1..13.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(27, 5), out qtd);
                                                        int qtdFat = 0;
                                                        int.TryParse(line_.Substring(64, 5), out qtdFat);
                                                        // The total is the sum of both quantity fields,
                                                        // while the invoiced quantity is the first one
                                                        // alone. 5 at 27 and 3 at 64 give 8 ordered and 5
                                                        // invoiced.
                                                        int qtdTotal = qtd + qtdFat;
                                                        objPedidoItem.Quantidade = qtdTotal;
                                                        objPedidoItem.QuantidadeFaturada = qtd;
                                                        decimal desconto = 0;
                                                        // Discount "ddd,dd" at 32..36, so "00500" becomes
                                                        // 5.00.
                                                        decimal.TryParse(line_.Substring(32, 3) + "," + line_.Substring(35, 2), NumberStyles.Any, c_Info, out desconto);
                                                        decimal precoPool = 0;
                                                        // Unit price is 10 integer digits at 37 plus 2
                                                        // decimals at 47, so "0000000123" and "45" give
                                                        // 123.45.
                                                        decimal.TryParse(line_.Substring(37, 10) + "," + line_.Substring(47, 2), NumberStyles.Any, c_Info, out precoPool);

                                                        // The item line must reach 69 characters for the
                                                        // second quantity. Shorter lines throw before the
                                                        // item is added.
                                                        objPedidoItem.PrecoFinalUn = precoPool;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 26 e 65
                                            case 26:
                                            case 65:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Layouts 26 and 65 use two-digit record types.
                                                    // Items are type 3.
                                                    int.TryParse(line_.Substring(0, 2), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ at 8..21.
                                                        objPedido.CliCNPJ = line_.Substring(8, 14);
                                                        // The 6-character default at 28..33 is set first, so
                                                        // it stands if the version check finds no match or
                                                        // throws.
                                                        objPedido.PedCodEDI = line_.Substring(28, 6);
                                                        try
                                                        {
                                                            decimal layout = 0;
                                                            // The header carries a layout version at 2..7, and
                                                            // its order code moves with it. 1 and 1.01 use 10
                                                            // characters at 28, 1.03 and later use 9 at 31, and
                                                            // anything else keeps the 6 at 28. An unparseable
                                                            // version leaves 0 and the 6-character code.
                                                            decimal.TryParse(line_.Substring(2, 6).Replace(".", ","), NumberStyles.Any, c_Info, out layout);
                                                            // Examples: "001.00" gives 1 and takes 10 characters
                                                            // at 28. "001.02" matches neither branch and keeps 6
                                                            // at 28. "001.10" is at least 1.03 and takes 9 at
                                                            // 31. A header too short for the longer read throws
                                                            // inside the try and keeps the default.
                                                            if (layout == 1 || layout == 1.01M)
                                                                objPedido.PedCodEDI = line_.Substring(28, 10);
                                                            else if (layout >= 1.03M)
                                                                objPedido.PedCodEDI = line_.Substring(31, 9);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                        // Added after the version block, so the order exists
                                                        // whether or not that block failed.
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        int tipoItem = 0;
                                                        // The item type is the single character at 2. A
                                                        // non-digit gives 0, which is stored as "0" and
                                                        // handled as an EAN.
                                                        int.TryParse(line_.Substring(2, 1), out tipoItem);
                                                        // Item type 1 carries an internal product code and
                                                        // any other value an EAN. The type is kept for the
                                                        // return file.
                                                        objPedidoItem.ConteudoRetorno3 = tipoItem.ToString();
                                                        if (tipoItem == 1)
                                                            objPedidoItem.ProdCodBI = line_.Substring(3, 13);
                                                        else
                                                            objPedidoItem.ProdEAN = line_.Substring(3, 13);

                                                        int qtd = 0;
                                                        // Quantity is 7 digits at 16..22.
                                                        int.TryParse(line_.Substring(16, 7), out qtd);
                                                        objPedidoItem.Quantidade = qtd;

                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 27
                                            case 27:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    // Layout 27 builds one order per distinct
                                                    // distributor CNPJ before reading items. The first
                                                    // header triggers a scan of the whole file. The file
                                                    // is then reopened and read from the top again, and
                                                    // the repeated header is skipped because orders now
                                                    // exist.
                                                    if (intLinha == 1 && pedidos.Count == 0)
                                                    {
                                                        // Read before the scan starts. A header shorter than
                                                        // 37 characters throws here, pedidos stays empty,
                                                        // and the next type 1 line starts the scan again.
                                                        string cnpjFatura = line_.Substring(18, 14);
                                                        string codigoEDI = line_.Substring(32, 5);
                                                        //Primeiro le-se o arquivo, para saber quais CNPJs de distribuidoras existem
                                                        line_ = reader.ReadLine();
                                                        while (line_ != null)
                                                        {
                                                            if (!line_.Trim().Equals(""))
                                                            {
                                                                // During the scan only type 3 lines count. Types 1,
                                                                // 2 and 4 are passed over, and blank lines are
                                                                // skipped.
                                                                int.TryParse(line_.Substring(0, 1), out intLinha);
                                                                if (intLinha == 3)
                                                                {
                                                                    // Distributor lines shorter than 55 characters are
                                                                    // ignored, both in the scan and in item assignment.
                                                                    if (!(line_.Length < 55))
                                                                    {
                                                                        // The distributor CNPJ is 14 characters at 41..54,
                                                                        // compared exactly, so the same number with
                                                                        // different padding counts as a new distributor.
                                                                        string cnpjDistribuidora = line_.Substring(41, 14);
                                                                        // True means the CNPJ is not yet among the orders.
                                                                        // All orders share the client CNPJ and the EDI code
                                                                        // from the first header.
                                                                        bool existeCnpj = true;
                                                                        foreach (Pedido item in pedidos)
                                                                        {
                                                                            if (item.DistCNPJ == cnpjDistribuidora)
                                                                            {
                                                                                existeCnpj = false;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if (existeCnpj)
                                                                        {
                                                                            // Example: type 3 lines naming X, Y, X give two
                                                                            // orders, 1 for X and 2 for Y.
                                                                            pedcod = ++pedcod;

                                                                            Pedido objPedido = new Pedido();
                                                                            objPedido.PedCod = pedcod;
                                                                            objPedido.CliCNPJ = cnpjFatura;
                                                                            objPedido.PedCodEDI = codigoEDI;
                                                                            objPedido.DistCNPJ = cnpjDistribuidora;
                                                                            pedidos.Add(objPedido);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            line_ = reader.ReadLine();
                                                        }
                                                        // Reopening restarts from the first line. The line
                                                        // counter is not reset, so logged line numbers after
                                                        // this point run past the real ones.
                                                        reader.Close();
                                                        // The old reader is closed before the file is opened
                                                        // again, so only one handle is held.
                                                        reader = fileInfo.OpenText();
                                                        // This loads the first line, but the ReadLine at the
                                                        // bottom of the loop replaces it before it is
                                                        // examined. Processing resumes at the second
                                                        // physical line.
                                                        line_ = reader.ReadLine();
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        // A type 2 line holds the product and quantity. It
                                                        // stays pending until a type 3 line names a
                                                        // distributor that owns an order.
                                                        itemDistribuidora = new PedidoItem();
                                                        // EAN at 6..18, and quantity as 5 digits at 19..23.
                                                        // A new type 2 line replaces a pending item that no
                                                        // type 3 line placed, and that item is lost.
                                                        itemDistribuidora.ProdEAN = line_.Substring(6, 13);

                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(19, 5), out qtd);

                                                        // Each product gets a fresh list of every
                                                        // distributor offering it. That list is shared with
                                                        // the item by reference, so type 3 lines added after
                                                        // assignment still show up on the item.
                                                        listaProdutoDistribuidora = new List<PedidoItemDistribuidoraProduto>();
                                                        itemDistribuidora.ItensProdutoDistribuidora = listaProdutoDistribuidora;
                                                        itemDistribuidora.Quantidade = qtd;

                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        if (!(line_.Length < 55))
                                                        {
                                                            string cnpjDistribuidora = line_.Substring(41, 14);

                                                            // Orders are tried in creation order, which is the
                                                            // order in which distributors first appeared during
                                                            // the scan.
                                                            foreach (Pedido item in pedidos)
                                                            {
                                                                // The pending item goes to the first order with the
                                                                // same distributor and is then cleared, so each
                                                                // product lands in exactly one order. Later
                                                                // distributors only enter the shared list.
                                                                if (item.DistCNPJ == cnpjDistribuidora && itemDistribuidora != null)
                                                                {
                                                                    // The 8-character code at 23..30 from the
                                                                    // distributor that receives the item is stored on
                                                                    // the item itself.
                                                                    itemDistribuidora.ProdCodBI_Retorno = line_.Substring(23, 8);
                                                                    if (item.Itens == null)
                                                                        item.Itens = new List<PedidoItem>();

                                                                    item.Itens.Add(itemDistribuidora);
                                                                    itemDistribuidora = null;
                                                                    break;
                                                                }
                                                            }

                                                            // Every type 3 line long enough adds its distributor
                                                            // to the product's list, including the distributor
                                                            // that received the item.
                                                            if (!string.IsNullOrEmpty(cnpjDistribuidora))
                                                            {
                                                                // A type 3 line before any type 2 line finds no
                                                                // list, and the Add throws and is logged as a line
                                                                // error.
                                                                var listNew = listaProdutoDistribuidora;
                                                                listNew.Add(new PedidoItemDistribuidoraProduto
                                                                {
                                                                    DistCNPJ = cnpjDistribuidora,
                                                                    ProdCodBI_Retorno = line_.Substring(23, 8)
                                                                });
                                                            }
                                                        }
                                                    }
                                                    else if (intLinha == 4 && pedidos.Count > 0)
                                                    {
                                                        //Gerar a string de outras distribuidoras para cada Nota Fiscal gerada
                                                        List<string> pedDist = new List<string>();
                                                        // Walks backwards so RemoveAt does not shift the
                                                        // orders still to be visited. The CNPJ is collected
                                                        // before removal, so distributors of dropped orders
                                                        // still appear in the resend lists.
                                                        for (int i = pedidos.Count - 1; i >= 0; i--)
                                                        {
                                                            if (!string.IsNullOrEmpty(pedidos[i].DistCNPJ))
                                                                pedDist.Add(pedidos[i].DistCNPJ);

                                                            //Se executar somente o passo 04, sem executar passo 3 ainda, excluir o Pedido da Lista.
                                                            if (pedidos[i].Itens == null)
                                                                pedidos.RemoveAt(i);
                                                        }

                                                        // Each order lists every other collected
                                                        // distributor, and only when more than one was
                                                        // found. A repeated type 4 line rebuilds the lists
                                                        // from scratch.
                                                        if (pedDist.Count > 1)
                                                        {
                                                            // Example: orders for X, Y and Z give X the list [Y,
                                                            // Z], Y the list [X, Z] and Z the list [X, Y]. The
                                                            // two backward walks restore file order.
                                                            foreach (Pedido ped in pedidos)
                                                            {
                                                                ped.DistribuidoresReenvio = new List<string>();
                                                                for (int i = pedDist.Count - 1; i >= 0; i--)
                                                                {
                                                                    var dist = pedDist[i];
                                                                    if (dist != ped.DistCNPJ)
                                                                    {
                                                                        ped.DistribuidoresReenvio.Add(dist);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 29
                                            case 29:
                                                {
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 31
                                            case 31:
                                                {
                                                    codigoTipo = 1;
                                                    // Semicolon columns as in layout 6, except that the
                                                    // order code comes from the file name instead of a
                                                    // column.
                                                    string[] linhaColunas = line_.Split(new string[] { ";" }, StringSplitOptions.None);

                                                    int intLinha = -1;
                                                    int.TryParse(linhaColunas[0], out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.CliCNPJ = linhaColunas[1];
                                                        // The EDI order code is the second underscore part
                                                        // of the file name. "PED_12345.ped" gives
                                                        // "12345.ped" and "PED_12345_X.ped" gives "12345".
                                                        // Names without an underscore leave it unset.
                                                        string[] nomeArquivoPedEDI = fileInfo.Name.Split(new string[] { "_" }, StringSplitOptions.None);
                                                        if (nomeArquivoPedEDI.Length > 1)
                                                            objPedido.PedCodEDI = nomeArquivoPedEDI[1];
                                                        // Columns 3, 4 and 6 need a header of at least seven
                                                        // columns. The order is added only after all are
                                                        // read.
                                                        objPedido.PedCodCliente = linhaColunas[6];
                                                        objPedido.CPCodBI = linhaColunas[4];
                                                        objPedido.DistCNPJ = linhaColunas[3];
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // Item columns 1 to 3 hold EAN, quantity and
                                                        // discount. No price column is read.
                                                        objPedidoItem.ProdEAN = linhaColunas[1];

                                                        int qtd = 0;
                                                        int.TryParse(linhaColunas[2], out qtd);
                                                        decimal desconto = 0;
                                                        decimal.TryParse(linhaColunas[3].Replace(".", ","), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 32
                                            case 32:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Record type at 4..5, as in layout 2. The CNPJ is
                                                    // reused as client code and the EAN as product code.
                                                    int.TryParse(line_.Substring(4, 2), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.CliCNPJ = line_.Substring(6, 14);
                                                        objPedido.CliCodBI = objPedido.CliCNPJ;
                                                        // The order code is 6 untrimmed characters at
                                                        // 32..37, and the payment code 4 at 39..42. Position
                                                        // 38 is not read.
                                                        objPedido.PedCodEDI = line_.Substring(32, 6);
                                                        objPedido.CPCodBI = line_.Substring(39, 4);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        objPedidoItem.ProdEAN = line_.Substring(6, 13);
                                                        objPedidoItem.ProdCodBI = objPedidoItem.ProdEAN;
                                                        int qtd = 0;
                                                        // Quantity is 4 digits at 32..35. No discount is
                                                        // set.
                                                        int.TryParse(line_.Substring(32, 4), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 35
                                            case 35:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.CliCodBI = line_.Substring(1, 6);
                                                        // The header carries both a 6-character client code
                                                        // and a 14-character CNPJ.
                                                        objPedido.CliCNPJ = line_.Substring(7, 14);
                                                        // The order code is 12 characters at 21..32, so
                                                        // headers need 33 characters.
                                                        objPedido.PedCodEDI = line_.Substring(21, 12);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN is 14 characters here and is also stored as
                                                        // the internal product code.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 14);
                                                        objPedidoItem.ProdCodBI = objPedidoItem.ProdEAN;
                                                        int qtd = 0;
                                                        // Quantity is 5 digits at 15..19.
                                                        int.TryParse(line_.Substring(15, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 37
                                            case 37:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        // The order code is 12 untrimmed characters at
                                                        // 16..27.
                                                        objPedido.PedCodEDI = line_.Substring(16, 12);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // Item fields sit where layout 1 has them: EAN at
                                                        // 13..25, quantity at 26..30 and discount "ddd,dd"
                                                        // at 31..35.
                                                        objPedidoItem.ProdEAN = line_.Substring(13, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(26, 5), out qtd);
                                                        decimal valor = 0;
                                                        decimal.TryParse(line_.Substring(31, 3) + "," + line_.Substring(34, 2), NumberStyles.Any, c_Info, out valor);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = valor;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 38
                                            case 38:
                                                {
                                                    // Contains is case-sensitive and matches "FIM"
                                                    // anywhere in the line. A data line holding that
                                                    // text in any field is skipped as well.
                                                    codigoTipo = 1;
                                                    // Layout 38 has no record types. Any line containing
                                                    // "FIM" is skipped, and every other line is an item.
                                                    if (!line_.Contains("FIM"))
                                                    {
                                                        // The first item line also supplies the single order
                                                        // header for the whole file, so the file yields at
                                                        // most one order.
                                                        if (pedidos.Count == 0)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;

                                                            // Client code 6 at 0..5, CNPJ 15 at 137..151 and
                                                            // order code 6 at 180..185, all taken from the first
                                                            // item line.
                                                            objPedido.CliCodBI = line_.Substring(0, 6);
                                                            objPedido.CliCNPJ = line_.Substring(137, 15);
                                                            objPedido.PedCodEDI = line_.Substring(180, 6);
                                                            pedidos.Add(objPedido);
                                                        }

                                                        if (pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // Lines must reach position 306 for the EAN. The
                                                            // product code at 69..75 is also kept for the return
                                                            // file.
                                                            objPedidoItem.ProdEAN = line_.Substring(294, 13);
                                                            objPedidoItem.ProdCodBI = line_.Substring(69, 7);
                                                            objPedidoItem.ProdCodBI_Retorno = objPedidoItem.ProdCodBI;
                                                            int qtd = 0;
                                                            // Quantity is 5 digits at 12..16.
                                                            int.TryParse(line_.Substring(12, 5), out qtd);
                                                            objPedidoItem.Quantidade = qtd;
                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 39
                                            case 39:
                                                {
                                                    codigoTipo = 1;

                                                    // Blank lines never get here, so this check adds
                                                    // nothing beyond the Trim test above.
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        int intLinha = -1;
                                                        int.TryParse(line_.Substring(0, 1), out intLinha);
                                                        if (intLinha == 1)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // The order starts empty. Its code and CNPJ arrive
                                                            // on later type 2 and type 3 lines.
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The order code and CNPJ come from separate type 2
                                                            // and type 3 lines, after the type 1 line that opens
                                                            // the order.
                                                            objPedido.PedCodEDI = line_.Substring(1, 10);
                                                        }
                                                        else if (intLinha == 3 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // CNPJ at 1..14. A later type 3 line for the same
                                                            // order overwrites it.
                                                            objPedido.CliCNPJ = line_.Substring(1, 14);
                                                        }
                                                        else if (intLinha == 7 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // EAN at 1..13, and quantity as 5 digits at 14..18.
                                                            objPedidoItem.ProdEAN = line_.Substring(1, 13);
                                                            int qtd = 0;
                                                            int.TryParse(line_.Substring(14, 5), out qtd);
                                                            objPedidoItem.Quantidade = qtd;
                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 42, 67 e 71
                                            case 42:
                                            case 67:
                                            case 71:
                                                {
                                                    codigoTipo = 1;

                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        int intLinha = -1;
                                                        // Type 0 opens an order for a distributor, type 1
                                                        // fills its client data, and type 2 adds items.
                                                        int.TryParse(line_.Substring(0, 1), out intLinha);

                                                        //Cabecalho
                                                        if (intLinha == 0)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // The distributor CNPJ is 15 characters at 16..30.
                                                            objPedido.DistCNPJ = line_.Substring(16, 15);
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 1)
                                                        {
                                                            // Type 1 uses the last order without a Count check.
                                                            // Without a type 0 header first, the index throws
                                                            // and the line is logged.
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The order code is 12 untrimmed characters at
                                                            // 16..27, the client code at 43..57 is trimmed, and
                                                            // the client CNPJ is 15 characters at 1..15.
                                                            objPedido.PedCodEDI = line_.Substring(16, 12);
                                                            objPedido.PedCodCliente = line_.Substring(43, 15).Trim();
                                                            objPedido.CliCNPJ = line_.Substring(1, 15);
                                                        }
                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            // qtd here is a column offset, not a quantity: 0 for
                                                            // layouts 42 and 67, and 1 for layout 71.
                                                            int qtd = 0;
                                                            // Layout 71 items are one character wider: a
                                                            // 14-character EAN, with every later field shifted
                                                            // right by one.
                                                            if (edi.EDILayoutCod == 71)
                                                                qtd++;
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // The second argument is a length, so this reads 13
                                                            // characters, or 14 for layout 71. For 71 the
                                                            // quantity then sits at 27..31, the discount at
                                                            // 32..36 and the payment code at 37..39.
                                                            objPedidoItem.ProdEAN = line_.Substring(13, 13 + qtd);
                                                            int intQuantidade = 0;
                                                            int.TryParse(line_.Substring(26 + qtd, 5), out intQuantidade);
                                                            objPedidoItem.Quantidade = intQuantidade;
                                                            decimal desconto = 0;
                                                            // Discount "ddd,dd", so "01000" becomes 10.00.
                                                            decimal.TryParse(line_.Substring(31 + qtd, 3) + "," + line_.Substring(34 + qtd, 2), NumberStyles.Any, c_Info, out desconto);
                                                            // Each item line overwrites the order's payment
                                                            // code, so the last item wins.
                                                            objPedido.CPCodBI = line_.Substring(36 + qtd, 3);
                                                            objPedidoItem.Desconto = desconto;
                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 44
                                            case 44:
                                                {


                                                    break;
                                                }
                                            #endregion
                                            #region Layout 45
                                            case 45:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The CNPJ at 66..79 needs 80 characters. The order
                                                        // code is 12 untrimmed characters at 7..18.
                                                        objPedido.CliCNPJ = line_.Substring(66, 14);
                                                        objPedido.PedCodEDI = line_.Substring(7, 12);
                                                        // The distributor CNPJ is read only from headers of
                                                        // at least 94 characters.
                                                        if (line_.Length >= 94)
                                                            objPedido.DistCNPJ = line_.Substring(80, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        objPedidoItem.ProdEAN = line_.Substring(2, 13);
                                                        int qtd = 0;
                                                        // Quantity is 5 digits at 15..19. The price field
                                                        // follows at 20..34.
                                                        int.TryParse(line_.Substring(15, 5), out qtd);
                                                        decimal desconto = 0;
                                                        // The discount is always 0 in this layout.
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedidoItem.Desconto = desconto;
                                                        // decimal.Parse uses the current culture, not
                                                        // c_Info. Plain digits parse the same either way.
                                                        try
                                                        {
                                                            // Price has two implied decimals, for example
                                                            // "000000000001999" becomes 19.99. A failed parse
                                                            // leaves it unset.
                                                            objPedidoItem.PrecoFinalUn = decimal.Parse(line_.Substring(20, 15)) / 100;
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 47
                                            case 47:
                                                {
                                                    codigoTipo = 1;
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        // Stays -1 for letters other than A, B and D, so
                                                        // those lines match no branch below.
                                                        int intLinha = -1;
                                                        // Record types are letters, compared
                                                        // case-insensitively: A opens an order, D sets its
                                                        // code, and B adds an item. Other letters are
                                                        // ignored.
                                                        switch (line_.ToUpper().Substring(0, 1))
                                                        {
                                                            case "A":
                                                                intLinha = 1;
                                                                break;
                                                            case "B":
                                                                intLinha = 2;
                                                                break;
                                                            case "D":
                                                                intLinha = 4;
                                                                break;
                                                        }
                                                        if (intLinha == 1)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // Only 8 characters are kept as CNPJ, and
                                                            // 6-character product codes are stored in the EAN
                                                            // field.
                                                            objPedido.CliCNPJ = line_.Substring(1, 8);
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 4 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The order code is 8 characters at 1..8.
                                                            objPedido.PedCodEDI = line_.Substring(1, 8);
                                                        }
                                                        // A plain if rather than else-if. intLinha has a
                                                        // single value per line, so at most one branch still
                                                        // runs.
                                                        if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            objPedidoItem.ProdEAN = line_.Substring(1, 6);
                                                            objPedidoItem.ProdCodBI_Retorno = objPedidoItem.ProdEAN;
                                                            int qtd = 0;
                                                            // Quantity is 7 digits at 7..13.
                                                            int.TryParse(line_.Substring(7, 7), out qtd);
                                                            objPedidoItem.Quantidade = qtd;
                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 48
                                            case 48:
                                                {

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 49
                                            case 49:
                                                {
                                                    codigoTipo = 1;
                                                    long codBTS = 0;
                                                    // Layout 49 has no header records. Consecutive lines
                                                    // with the same code at 49..58 form one order, and a
                                                    // change of code starts the next. A code that parses
                                                    // as 0 neither opens an order nor adds an item.
                                                    long.TryParse(line_.Substring(49, 10), out codBTS);
                                                    // When the previous code was non-zero, a line whose
                                                    // code parses to 0 still opens an order with code
                                                    // "0" but adds no item. Example: 100, 100, 0, 100
                                                    // gives three orders, the middle one empty.
                                                    if (codigoBTS != codBTS)
                                                    {
                                                        codigoBTS = codBTS;
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The client code is 8 characters at 2..9.
                                                        objPedido.CliCodBI = line_.Substring(2, 8);
                                                        {
                                                            long BuffCliCodBI = 0;
                                                            long.TryParse(objPedido.CliCodBI, out BuffCliCodBI);
                                                            // A client code that is non-numeric or zero is
                                                            // replaced by the file name without extension.
                                                            if (BuffCliCodBI == 0)
                                                                objPedido.CliCodBI = Path.GetFileNameWithoutExtension(fileInfo.Name);
                                                        }
                                                        // The code is the parsed number, so leading zeros
                                                        // are gone: "0000012345" gives "12345".
                                                        objPedido.PedCodEDI = codigoBTS.ToString();
                                                        pedidos.Add(objPedido);
                                                    }

                                                    if (codBTS > 0)
                                                    {
                                                        // Every non-zero code reaching this point either
                                                        // matched the order just used or opened a new one
                                                        // above, so the last order is the right one.
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 20..32, and quantity as 5 digits at 33..37.
                                                        objPedidoItem.ProdEAN = line_.Substring(20, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(33, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }


                                                    break;
                                                }
                                            #endregion
                                            #region Layout 50
                                            case 50:
                                                {
                                                    codigoTipo = 1;
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        // Pipe-separated with a numeric type in column 0.
                                                        var colunas = line_.Split(new string[] { "|" }, StringSplitOptions.None);
                                                        int intLinha = -1;
                                                        int.TryParse(colunas[0], out intLinha);
                                                        if (intLinha == 1)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // Columns 1, 3 and 4 fill the order code, CNPJ and
                                                            // distributor. Column 2 is not read.
                                                            objPedido.PedCodEDI = colunas[1];
                                                            objPedido.CliCNPJ = colunas[3];
                                                            objPedido.DistCNPJ = colunas[4];
                                                            pedidos.Add(objPedido);
                                                        }

                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // Item columns: EAN in 2, quantity in 5 and value in
                                                            // 7. Columns 1, 3, 4 and 6 are not read. A line with
                                                            // fewer than eight columns throws, and the item is
                                                            // lost.
                                                            objPedidoItem.ProdEAN = colunas[2];

                                                            int qtd = 0;
                                                            int.TryParse(colunas[5], out qtd);
                                                            objPedidoItem.Quantidade = qtd;

                                                            decimal preco = 0;
                                                            // Column 7 is parsed with pt-BR rules, so a dot
                                                            // there is read as a thousands separator.
                                                            decimal.TryParse(colunas[7], NumberStyles.Any, c_Info, out preco);
                                                            // The column 7 value is stored as the discount, so
                                                            // "12,5" gives 12.5 while "12.5" gives 125.
                                                            objPedidoItem.Desconto = preco;

                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 51
                                            case 51:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The client code is 8 characters at 1..8.
                                                        objPedido.CliCodBI = line_.Substring(1, 8);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        // Ten characters at 1..10, trimmed, serve as both
                                                        // order codes.
                                                        pedidos[pedidos.Count - 1].PedCodEDI = line_.Substring(1, 10).Trim();
                                                        pedidos[pedidos.Count - 1].PedCodCliente = pedidos[pedidos.Count - 1].PedCodEDI;
                                                    }
                                                    else if (intLinha == 7 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The product code is 10 characters at 1..10,
                                                        // untrimmed. No EAN is set.
                                                        objPedidoItem.ProdCodBI = line_.Substring(1, 10);

                                                        int qtdInt = 0;
                                                        int.TryParse(line_.Substring(11, 5), out qtdInt);
                                                        objPedidoItem.Quantidade = qtdInt;
                                                        // The product code is also copied to the third
                                                        // return field.
                                                        objPedidoItem.ConteudoRetorno3 = objPedidoItem.ProdCodBI;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 52
                                            case 52:
                                                {
                                                    codigoTipo = 1;
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        // Record types 1, 2 and 5 are handled. Any other
                                                        // value is ignored.
                                                        int intLinha = -1;
                                                        // Layout 52 uses a three-digit record type such as
                                                        // "001".
                                                        int.TryParse(line_.Substring(0, 3), out intLinha);
                                                        if (intLinha == 1)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // CNPJ at 3..16.
                                                            objPedido.CliCNPJ = line_.Substring(3, 14);
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The distributor CNPJ and the order code come from
                                                            // the type 2 line, after the type 1 line that opens
                                                            // the order.
                                                            objPedido.DistCNPJ = line_.Substring(11, 14).Trim();
                                                            // The order code is 8 untrimmed characters at
                                                            // 25..32. The distributor above is trimmed.
                                                            objPedido.PedCodEDI = line_.Substring(25, 8);
                                                            objPedido.PedCodCliente = line_.Substring(25, 8);
                                                        }
                                                        else if (intLinha == 5 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // EAN at 3..15, and quantity as 4 digits at 26..29.
                                                            // Positions 16..25 are not read.
                                                            objPedidoItem.ProdEAN = line_.Substring(3, 13);
                                                            int qtdInt = 0;
                                                            int.TryParse(line_.Substring(26, 4), out qtdInt);
                                                            objPedidoItem.Quantidade = qtdInt;
                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 53
                                            case 53:
                                                {

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 54
                                            case 54:
                                                {
                                                    codigoTipo = 1;
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        int intLinha = -1;
                                                        // Two-digit types: 00 opens an order, 01 gives
                                                        // client data, 02 the payment code, and 03 adds an
                                                        // item.
                                                        int.TryParse(line_.Substring(0, 2), out intLinha);
                                                        if (intLinha == 0)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // The distributor CNPJ is at 51..64.
                                                            objPedido.DistCNPJ = line_.Substring(51, 14);
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 1)
                                                        {
                                                            // Type 1 has no Count check, so it needs a type 0
                                                            // header before it. The client CNPJ at 263 requires
                                                            // lines of at least 277 characters.
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The 15 characters at 2..16 are kept untrimmed as
                                                            // the EDI code and trimmed as the client code.
                                                            objPedido.PedCodEDI = line_.Substring(2, 15);
                                                            objPedido.PedCodCliente = line_.Substring(2, 15).Trim();
                                                            objPedido.CliCNPJ = line_.Substring(263, 14);
                                                        }
                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The payment code is 3 characters at 10..12.
                                                            objPedido.CPCodBI = line_.Substring(10, 3);
                                                        }
                                                        else if (intLinha == 3 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // The EAN is 14 characters at 8..21.
                                                            objPedidoItem.ProdEAN = line_.Substring(8, 14);
                                                            int qtdInt = 0;
                                                            // Fifteen digits can exceed the int range. Such a
                                                            // quantity fails and is stored as 0.
                                                            int.TryParse(line_.Substring(25, 15), out qtdInt);
                                                            objPedidoItem.Quantidade = qtdInt;

                                                            decimal desconto = 0;
                                                            // Discount is 8 integer digits at 73 plus 2 decimals
                                                            // at 81, for example "00000012" and "50" give 12.50.
                                                            decimal.TryParse(line_.Substring(73, 8) + "," + line_.Substring(81, 2), NumberStyles.Any, c_Info, out desconto);
                                                            objPedidoItem.Desconto = desconto;

                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 55
                                            case 55:
                                                {
                                                    codigoTipo = 1;
                                                    if (!string.IsNullOrEmpty(line_))
                                                    {
                                                        int intLinha = -1;
                                                        int.TryParse(line_.Substring(0, 2), out intLinha);
                                                        if (intLinha == 1)
                                                        {
                                                            pedcod = ++pedcod;
                                                            Pedido objPedido = new Pedido();
                                                            objPedido.PedCod = pedcod;
                                                            // Unlike layout 54, a single type 01 header opens
                                                            // the order and carries its code, client CNPJ and
                                                            // distributor together.
                                                            objPedido.PedCodEDI = line_.Substring(2, 15);
                                                            objPedido.PedCodCliente = line_.Substring(2, 15).Trim();
                                                            // The header must be at least 351 characters long to
                                                            // hold the distributor CNPJ at 337.
                                                            objPedido.CliCNPJ = line_.Substring(263, 14);
                                                            objPedido.DistCNPJ = line_.Substring(337, 14);
                                                            pedidos.Add(objPedido);
                                                        }
                                                        else if (intLinha == 2 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            // The payment code is 3 characters at 10..12, as in
                                                            // layout 54.
                                                            objPedido.CPCodBI = line_.Substring(10, 3);
                                                        }
                                                        else if (intLinha == 3 && pedidos.Count > 0)
                                                        {
                                                            Pedido objPedido = pedidos[pedidos.Count - 1];
                                                            if (objPedido.Itens == null)
                                                                objPedido.Itens = new List<PedidoItem>();
                                                            PedidoItem objPedidoItem = new PedidoItem();
                                                            // Item lines share layout 54's positions.
                                                            objPedidoItem.ProdEAN = line_.Substring(8, 14);
                                                            int qtdInt = 0;
                                                            int.TryParse(line_.Substring(25, 15), out qtdInt);
                                                            objPedidoItem.Quantidade = qtdInt;

                                                            decimal desconto = 0;
                                                            decimal.TryParse(line_.Substring(73, 8) + "," + line_.Substring(81, 2), NumberStyles.Any, c_Info, out desconto);
                                                            objPedidoItem.Desconto = desconto;

                                                            objPedido.Itens.Add(objPedidoItem);
                                                        }
                                                    }

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 56
                                            case 56:
                                                {
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 57
                                            case 57:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Single-digit types: 0 opens an order, 1 gives the
                                                    // date and codes, and 3 adds an item.
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 0)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        // Layout 57 files are always mirror orders. The
                                                        // ordered and invoiced quantities are both set from
                                                        // the same field.
                                                        objPedido.Espelho = true;
                                                        objPedido.PedCod = pedcod;
                                                        // The distributor is at 9..22 and the client CNPJ at
                                                        // 64..77.
                                                        objPedido.DistCNPJ = line_.Substring(9, 14);
                                                        objPedido.CliCNPJ = line_.Substring(64, 14);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 1 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        // Substring returns eight characters whenever it
                                                        // succeeds, so the date is always set, spaces
                                                        // included. A line shorter than 74 throws first.
                                                        if (!string.IsNullOrEmpty(line_.Substring(66, 8)))
                                                            objPedido.DataPedido = line_.Substring(66, 8);
                                                        // The 6-character code at 82..87 needs 88
                                                        // characters. The date above is already set when
                                                        // this throws.
                                                        objPedido.PedCodCliente = line_.Substring(82, 6);
                                                        objPedido.PedCodEDI = objPedido.PedCodCliente;
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 14..26, and quantity as 6 digits at 69..74.
                                                        objPedidoItem.ProdEAN = line_.Substring(14, 13);
                                                        int qtdInt = 0;
                                                        int.TryParse(line_.Substring(69, 6), out qtdInt);
                                                        objPedidoItem.Quantidade = qtdInt;
                                                        objPedidoItem.QuantidadeFaturada = qtdInt;
                                                        decimal desconto = 0;
                                                        // Discount is "dd,dd" at 87..90, and the unit price
                                                        // has 10 integer digits at 75 plus 2 decimals at 85.
                                                        decimal.TryParse(line_.Substring(87, 2) + "," + line_.Substring(89, 2), NumberStyles.Any, c_Info, out desconto);
                                                        decimal precoPool = 0;
                                                        // Example: "0000000019" and "90" give 19.90.
                                                        decimal.TryParse(line_.Substring(75, 10) + "," + line_.Substring(85, 2), NumberStyles.Any, c_Info, out precoPool);

                                                        objPedidoItem.PrecoFinalUn = precoPool;
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }

                                                    break;
                                                }
                                            #endregion
                                            #region Layout 59
                                            case 59:
                                                {
                                                    codigoTipo = 1;

                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;

                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // CNPJ at 44..57. The order code is 10 characters at
                                                        // 24..33, trimmed, and fills both codes.
                                                        objPedido.CliCNPJ = line_.Substring(44, 14);
                                                        objPedido.PedCodEDI = line_.Substring(24, 10).Trim();
                                                        objPedido.PedCodCliente = objPedido.PedCodEDI;
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The 8-character code at 6 is kept for the return
                                                        // file. The EAN is up to 20 characters from 19,
                                                        // trimmed.
                                                        objPedidoItem.ProdCodBI_Retorno = line_.Substring(6, 8);
                                                        objPedidoItem.ProdEAN = line_.Substring(19, 20).Trim();
                                                        int qtd = 0;
                                                        // Quantity is 5 digits at 14..18, between the return
                                                        // code and the EAN.
                                                        int.TryParse(line_.Substring(14, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;

                                                        decimal desconto = 0;
                                                        // Discount "ddd,dd" at 48..52. The EAN field before
                                                        // it ends at 38.
                                                        decimal.TryParse(line_.Substring(48, 3) + "," + line_.Substring(51, 2), NumberStyles.Any, c_Info, out desconto);
                                                        objPedidoItem.Desconto = desconto;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 60
                                            case 60:
                                                {
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 61
                                            case 61:
                                                {
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 62
                                            case 62:
                                                {
                                                    codigoTipo = 1;
                                                    // Semicolons and pipes are both treated as
                                                    // separators. The first physical line is a header
                                                    // and is skipped, as are lines with fewer than three
                                                    // columns.
                                                    var colunas = line_.Replace(";", "|").Split(new string[] { "|" }, StringSplitOptions.None);
                                                    // line is the physical line number. When blank lines
                                                    // come first, the first non-blank line passes this
                                                    // test as data.
                                                    if (line > 1 && colunas.Length > 2)
                                                    {
                                                        // Column 0 is the client code, compared exactly.
                                                        string cliBTS = colunas[0];
                                                        Pedido pedido = null;
                                                        // Orders are grouped by client code across the whole
                                                        // file, so lines for the same client need not be
                                                        // adjacent. These orders never get an EDI order
                                                        // code.
                                                        foreach (Pedido ped in pedidos)
                                                        {
                                                            if (ped.CliCodBI == cliBTS)
                                                            {
                                                                pedido = ped;
                                                                break;
                                                            }
                                                        }
                                                        if (pedido == null)
                                                        {
                                                            pedcod = ++pedcod;
                                                            pedido = new Pedido();
                                                            pedido.CliCodBI = cliBTS;
                                                            pedido.PedCod = pedcod;
                                                            pedidos.Add(pedido);
                                                        }

                                                        if (pedido.Itens == null)
                                                            pedido.Itens = new List<PedidoItem>();

                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The product code is column 1 and the quantity
                                                        // column 2. Further columns are ignored.
                                                        objPedidoItem.ProdCodBI = colunas[1];

                                                        int qtd = 0;
                                                        int.TryParse(colunas[2], out qtd);
                                                        objPedidoItem.Quantidade = qtd;

                                                        pedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 63
                                            case 63:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;

                                                        // CNPJ at 54..67. The order code is 12 characters at
                                                        // 7..18 and fills both codes.
                                                        objPedido.CliCNPJ = line_.Substring(54, 14);
                                                        objPedido.PedCodEDI = line_.Substring(7, 12);
                                                        objPedido.PedCodCliente = line_.Substring(7, 12);
                                                        long outros = 0;
                                                        long.TryParse(line_.Substring(50, 3), out outros);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The EAN is 14 characters at 1..14, and the
                                                        // quantity 5 digits at 15..19.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 14);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(15, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 64
                                            case 64:
                                                {
                                                    codigoTipo = 1;
                                                    // Stays -1 for any other first character, including
                                                    // lower-case letters, and such lines are ignored.
                                                    int intLinha = -1;
                                                    // Record types are H (header), C (order data) and D
                                                    // (item), and they are case-sensitive here.
                                                    switch (line_.Substring(0, 1))
                                                    {
                                                        case "H":
                                                            intLinha = 1;
                                                            break;
                                                        case "C":
                                                            intLinha = 2;
                                                            break;
                                                        case "D":
                                                            intLinha = 3;
                                                            break;
                                                    }
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // The distributor is at 17..30 and the client CNPJ
                                                        // at 31..44.
                                                        objPedido.DistCNPJ = line_.Substring(17, 14);
                                                        objPedido.CliCNPJ = line_.Substring(31, 14);
                                                        long outros = 0;
                                                        long.TryParse(line_.Substring(50, 3), out outros);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        // The order type is 4 characters at 1..4 and the
                                                        // payment code 4 at 48..51. The order code is 20
                                                        // untrimmed characters at 60..79, used for both
                                                        // codes.
                                                        objPedido.TipoPedCodBI = line_.Substring(1, 4);
                                                        objPedido.CPCodBI = line_.Substring(48, 4);
                                                        objPedido.PedCodEDI = line_.Substring(60, 20);
                                                        // These fields are set before the observation read
                                                        // below, so they stand even when that read throws.
                                                        objPedido.PedCodCliente = objPedido.PedCodEDI;
                                                        // Reading 200 characters from 105 requires C lines
                                                        // of at least 305 characters. Shorter lines throw,
                                                        // and the order then keeps no code.
                                                        objPedido.PedObservacoesNF = line_.Substring(105, 200).Trim();
                                                    }
                                                    else if (intLinha == 3 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The EAN is up to 18 characters at 1..18, trimmed.
                                                        // The quantity is 13 digits at 19..31. Positions
                                                        // 32..33 are not read.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 18).Trim();
                                                        int qtdInt = 0;
                                                        int.TryParse(line_.Substring(19, 13), out qtdInt);
                                                        objPedidoItem.Quantidade = qtdInt;

                                                        decimal preco = 0;
                                                        // Net price has 11 integer digits and 4 decimals,
                                                        // for example "00000000012" and "3400" give 12.34.
                                                        decimal.TryParse(line_.Substring(34, 11) + "," + line_.Substring(45, 4), NumberStyles.Any, c_Info, out preco);
                                                        // Only PrecoLiquido is set. Discount and the other
                                                        // prices stay unset.
                                                        objPedidoItem.PrecoLiquido = preco;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 66
                                            case 66:
                                                {
                                                    codigoTipo = 1;

                                                    var colunas = line_.Split(new string[] { ";" }, StringSplitOptions.None);
                                                    int tipo = -1;
                                                    int.TryParse(colunas[0], out tipo);
                                                    // A type 0 line stores a code that every following
                                                    // type 1 line uses as both of its order codes, until
                                                    // the next type 0 line.
                                                    if (tipo == 0)
                                                    {
                                                        // Column 1 of a type 0 line. The buffer starts empty
                                                        // for each file, so type 1 lines before any type 0
                                                        // line get empty codes.
                                                        clicnpjBuffer = colunas[1];
                                                    }
                                                    else if (tipo == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.PedCodCliente = clicnpjBuffer;
                                                        objPedido.PedCodEDI = clicnpjBuffer;
                                                        // Column 1 of the type 1 line is the client CNPJ.
                                                        objPedido.CliCNPJ = colunas[1];
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (tipo == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN from column 1. A line with fewer than five
                                                        // columns throws, and the item is lost.
                                                        objPedidoItem.ProdEAN = colunas[1];
                                                        int qtd = 0;
                                                        int.TryParse(colunas[3], out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        // Column 4 is kept for the return file. The quantity
                                                        // comes from column 3, and column 2 is not read.
                                                        objPedidoItem.ProdCodBI_Retorno = colunas[4];
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 69
                                            case 69:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    int.TryParse(line_.Substring(0, 1), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        // Layout 69 identifies the client by a 6-character
                                                        // code, and the same 12 characters serve as both
                                                        // order codes.
                                                        objPedido.CliCodBI = line_.Substring(1, 6);
                                                        // Twelve untrimmed characters at 7..18.
                                                        objPedido.PedCodEDI = line_.Substring(7, 12);
                                                        objPedido.PedCodCliente = line_.Substring(7, 12);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // The EAN is 14 characters at 1..14, and the
                                                        // quantity 5 digits at 15..19.
                                                        objPedidoItem.ProdEAN = line_.Substring(1, 14);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(15, 5), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                            #region Layout 70
                                            case 70:
                                                {
                                                    codigoTipo = 1;
                                                    int intLinha = -1;
                                                    // Layout 70 uses two-digit record types. The header
                                                    // carries CNPJ, client code, order code and payment
                                                    // code together.
                                                    int.TryParse(line_.Substring(0, 2), out intLinha);
                                                    if (intLinha == 1)
                                                    {
                                                        pedcod = ++pedcod;
                                                        Pedido objPedido = new Pedido();
                                                        objPedido.PedCod = pedcod;
                                                        objPedido.CliCNPJ = line_.Substring(2, 14);
                                                        // The client code is 10 characters at 16..25, the
                                                        // order code 8 at 26..33, and the payment code 10 at
                                                        // 46..55. Positions 34..45 are not read.
                                                        objPedido.CliCodBI = line_.Substring(16, 10);
                                                        objPedido.PedCodEDI = line_.Substring(26, 8);
                                                        objPedido.PedCodCliente = objPedido.PedCodEDI;
                                                        objPedido.CPCodBI = line_.Substring(46, 10);
                                                        pedidos.Add(objPedido);
                                                    }
                                                    else if (intLinha == 2 && pedidos.Count > 0)
                                                    {
                                                        Pedido objPedido = pedidos[pedidos.Count - 1];
                                                        if (objPedido.Itens == null)
                                                            objPedido.Itens = new List<PedidoItem>();
                                                        PedidoItem objPedidoItem = new PedidoItem();
                                                        // EAN at 2..14, and quantity as 6 digits at 15..20.
                                                        objPedidoItem.ProdEAN = line_.Substring(2, 13);
                                                        int qtd = 0;
                                                        int.TryParse(line_.Substring(15, 6), out qtd);
                                                        objPedidoItem.Quantidade = qtd;
                                                        objPedido.Itens.Add(objPedidoItem);
                                                    }
                                                    break;
                                                }
                                            #endregion
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A bad line, typically a Substring past the end of a
                                        // short record or a failed Parse, is logged with its line
                                        // number and recorded in errosLeitura. Reading continues
                                        // with the next line, so one bad record never drops the
                                        // whole file.
                                        Functions.SaveException(e.Message, "RealizaLeitura - FileInfo (Linha " + line + ")", fileInfo, edi.EDICod);
                                        errosLeitura.Add(e.Message);
                                    }
                                }

                                // The next line is read after every record, including blank ones
                                // and ones that failed.
                                line_ = reader.ReadLine();
                                // Counts physical lines, so after the loop it is one more than the
                                // number of lines read: a three-line file leaves 4.
                                line++;
                            }
                            // Closed on the normal path. The catch below closes it when an
                            // exception escapes the loop.
                            reader.Close();

                        }
                    }
                    catch (Exception e)
                    {
                        // The reader may still be open when an exception escapes the line loop, so
                        // it is closed here before the file is moved.
                        if (reader != null)
                        {
                            // The finally block moves the file next, and an open handle on it
                            // would make that move fail.
                            reader.Close();
                        }
                        // Errors outside the per-line catch, such as opening the file, end reading
                        // for this file. The file is still archived in finally unless the
                        // sharing-violation rule keeps it.
                        Functions.SaveException(e.Message, "RealizaLeitura (File: '" + fileInfo.Name + "')", fileInfo, edi.EDICod);
                        // errosLeitura reaches the caller only when a return entry is built, which
                        // needs the line counter above 1.
                        errosLeitura.Add(e.Message);
                        // The check matches the English exception text, so it only triggers where
                        // the framework reports messages in English.
                        if (e.Message.ToUpper().Contains("BEING USED BY ANOTHER PROCESS"))
                            ocorreuErroDuranteLeitura = true;
                    }
                    finally
                    {
                        //Buscar arquivo novamente, se ocorrer erro na leitura for Used by another process
                        bool buscaNovAqr = true;
                        // Once a "being used by another process" error is seen, the flag stays set
                        // for the rest of this call. A file whose first line was never counted is
                        // then left in the inbox, so the next run picks it up again. Any other
                        // file is archived even if it failed.
                        if (ocorreuErroDuranteLeitura && line == 1)
                        {
                            // line is still 1 when nothing was read: OpenText failing on a locked
                            // file, a file rejected by the filter, or an empty file. Once the flag
                            // is set, all such files stay in the inbox for the rest of the call.
                            buscaNovAqr = false;
                        }
                        if (buscaNovAqr)
                        {
                            #region Mover para Diretorio de Leitura
                            string novoLocalRecebido = string.Empty;
                            // Captured before MoveTo, because MoveTo points fileInfo at the new
                            // location, and fileInfo.Name afterwards carries the time prefix.
                            string nomeArquivoOriginal = fileInfo.Name;
                            try
                            {
                                //Mover para diretorio de Leitura, na estrutura de EDI\read\ANO\MES\DIA
                                var destinoLeitura = Path.Combine(Functions.pathFiles + "/" + edi.EDICod + "/read/" + DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day);
                                // Month and day are written without leading zeros, so month 3 and
                                // day 7 give folders 3 and 7, not 03 and 07. Path.Combine with one
                                // argument returns it unchanged.
                                if (!Directory.Exists(destinoLeitura))
                                    Directory.CreateDirectory(destinoLeitura);
                                // The time prefix keeps same-named files apart within one day
                                // folder. Two arrivals with the same name in the same second still
                                // collide, and the move throws.
                                novoLocalRecebido = Path.Combine(destinoLeitura, DateTime.Now.ToString("HH_mm_ss") + " - " + fileInfo.Name);
                                // After this call fileInfo refers to the archived file.
                                fileInfo.MoveTo(novoLocalRecebido);
                            }
                            catch (Exception mex)
                            {
                                // If the Delete below throws too, that exception leaves the
                                // finally block, skips the return entry and reaches the outer
                                // catch, which ends the run.
                                Functions.SaveException(mex.Message, "RealizaLeitura - Finalização (Mov-File) (File: '" + fileInfo.Name + "')", fileInfo, edi.EDICod);
                                // If the archive move fails, the file is deleted from the inbox so
                                // it is not read again. CaminhoArquivo then stays empty for any
                                // entry built below.
                                fileInfo.Delete();
                            }
                            #endregion

                            #region Gerar Arquivo Retorno
                            // The line counter only passes 1 when at least one line was read, or
                            // when web-service orders were injected. Files that failed the layout
                            // filter or were empty are archived but produce no return entry.
                            if (line > 1)
                            {
                                // Failures while building entries are logged, and the loop still
                                // goes on to the next file.
                                try
                                {
                                    // By default the whole file becomes one return entry holding
                                    // every order. With RetornoPorPedido each order gets its own
                                    // entry, all pointing at the same archived file and sharing
                                    // the same error list.
                                    var arrPedidos = new List<List<Pedido>>();
                                    // By default this is a single entry holding the file's whole
                                    // order list.
                                    arrPedidos.Add(pedidos);

                                    // For the marker file this flag was forced on before the loop.
                                    if (edi.RetornoPorPedido)
                                    {
                                        // Cleared and rebuilt so that each order becomes its own
                                        // one-element list. With no orders the list ends up empty.
                                        arrPedidos.Clear();
                                        foreach (var ped in pedidos)
                                        {
                                            var listTemp = new List<Pedido>();
                                            listTemp.Add(ped);
                                            arrPedidos.Add(listTemp);
                                        }
                                    }

                                    // NomeArquivo reads fileInfo.Name after the move, so it holds
                                    // the time-prefixed archive name, while NomeArquivoOriginal
                                    // keeps the inbox name. Status follows the first order of each
                                    // entry only. With RetornoPorPedido set and no orders, this
                                    // loop adds nothing and throws nothing.
                                    foreach (var listPed in arrPedidos)
                                    {
                                        // listPed[0] needs at least one order. A file that was
                                        // read but yielded none throws here, which the catch below
                                        // logs, so no entry is returned for it.
                                        listaArquivoRetorno.Add(new EDIArquivo
                                        {
                                            EDI = edi,
                                            TipoArqCod = codigoTipo,
                                            Status = listPed[0].Espelho ? (int)Entity.Enumerators.EDIArquivoStatus.Espelho : (int)Entity.Enumerators.EDIArquivoStatus.Novo,
                                            NomeArquivo = fileInfo.Name,
                                            NomeArquivoOriginal = nomeArquivoOriginal,
                                            CaminhoArquivo = novoLocalRecebido,
                                            ErrosLeitura = errosLeitura,
                                            Pedidos = listPed
                                        });
                                    }
                                }
                                catch (Exception genEx)
                                {
                                    // Entries added before the failure stay in the result list.
                                    Functions.SaveException(genEx.Message, "RealizaLeitura - Finalização (Gera-Arquivo) (File: '" + fileInfo.Name + "')", fileInfo, edi.EDICod);
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception gexm)
            {
                // Errors that escape the per-file handling end the run, and the files gathered so
                // far are still returned.
                Functions.SaveException(gexm.Message, "RealizaLeitura - Geral", null, edi.EDICod);
            }
            // Reached on every path, since the outer catch falls through to it.
            return listaArquivoRetorno;
        }

        /// <summary>
        /// True when an archive entry, once combined with the base folder and normalised, still
        /// resolves inside that folder. Entries containing ".." or rooted paths fail and are
        /// skipped by the caller.
        /// </summary>
        private static bool EntradaDentroDoDiretorio(string diretorioBase, string nomeEntrada)
        {
            // GetFullPath resolves "." and ".." segments, and a rooted entry name makes
            // Path.Combine drop the base entirely.
            string baseCompleta = Path.GetFullPath(diretorioBase);
            // The separator is added only when missing, so a base given with or without a trailing
            // separator yields the same prefix.
            if (!baseCompleta.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseCompleta += Path.DirectorySeparatorChar;
            // Example with base "...\envio\": "sub\..\a.txt" resolves to "...\envio\a.txt" and
            // passes, while "..\a.txt" resolves to the parent folder and fails.
            string destino = Path.GetFullPath(Path.Combine(baseCompleta, nomeEntrada));
            // The trailing separator added above keeps a sibling folder such as "...\envio2" from
            // passing as inside "...\envio". The comparison ignores case, as Windows paths do.
            return destino.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }




    }
}
