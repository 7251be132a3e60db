/*
 * Holds one e-mail message's settings and sends it. The constructor stores everything in readonly
 * fields, and EnviarEmail builds a MailMessage from them and sends it synchronously through an
 * SmtpClient using the stored server, port, SSL flag and credentials, so one instance can send the
 * same message again.
 */
using System.Net;
using System.Net.Mail;

namespace Utils.Classes
{
    /// <summary>
    /// One e-mail message, sent through an SMTP server with a login and password.
    /// </summary>
    public class EmailHelper
    {
        private readonly string emailRemetente, nomeRemetente, destinatarios, copia, assunto, corpo, servidorSMTP, login, senha;
        private readonly bool html, ssl;
        private readonly MailPriority prioridade;
        private readonly int porta;
        private readonly string[] anexos;

        /// <summary>
        /// Nothing is checked here; invalid values fail only when EnviarEmail runs.
        /// </summary>
        public EmailHelper(string emailRemetente, string nomeRemetente, string destinatarios, string copia, string assunto, string corpo, bool html, MailPriority prioridade, string servidorSMTP, string login, string senha, int porta, bool ssl, string[] anexos)
        {
            this.emailRemetente = emailRemetente;
            this.nomeRemetente = nomeRemetente;
            this.destinatarios = destinatarios;
            this.copia = copia;
            this.assunto = assunto;
            this.corpo = corpo;
            this.html = html;
            this.prioridade = prioridade;
            this.servidorSMTP = servidorSMTP;
            this.login = login;
            this.senha = senha;
            this.porta = porta;
            this.ssl = ssl;
            this.anexos = anexos;
        }

        /// <summary>
        /// Sends the message. Recipients and copies are comma-separated address lists; each
        /// attachment is a file path.
        /// </summary>
        public void EnviarEmail()
        {
            // Disposing the message also disposes its attachments, which releases their file
            // handles.
            using (MailMessage mensagem = new MailMessage())
            using (SmtpClient smtp = new SmtpClient(servidorSMTP, porta))
            {
                // Throws FormatException if emailRemetente is not a valid address.
                mensagem.From = new MailAddress(emailRemetente, nomeRemetente);
                // Add parses a comma-separated list; a null or empty destinatarios throws.
                mensagem.To.Add(destinatarios);
                // The copy list is optional, so an empty value adds no CC.
                if (!string.IsNullOrEmpty(copia))
                {
                    mensagem.CC.Add(copia);
                }
                mensagem.Subject = assunto;
                mensagem.Body = corpo;
                mensagem.IsBodyHtml = html;
                mensagem.Priority = prioridade;
                // A null attachment array means no attachments.
                foreach (string anexo in anexos ?? new string[0])
                {
                    // Each path opens its file now; a missing file throws before anything is sent.
                    mensagem.Attachments.Add(new Attachment(anexo));
                }

                // Credentials are set even when login and senha are empty.
                smtp.Credentials = new NetworkCredential(login, senha);
                smtp.EnableSsl = ssl;
                // Blocks until the server accepts the message and throws SmtpException on failure.
                smtp.Send(mensagem);
            }
        }
    }
}
