// Stand-in for the web syllable service that DOSApp0 and DOSApp1 post their words to.
// The programs reach it as an HTTP proxy (http_proxy=http://127.0.0.1:8085), so it answers
// whatever host and path it is asked for. It reads the form field inputText (one word, or
// several words each ended with CRLF), syllabifies each non-empty line with the npm package
// hyphen (en-us patterns) and answers a page whose textarea holds the forms, one a line.
const http = require("http");
const { hyphenateSync } = require("hyphen/en-us");

const PORT = 8085;

http.createServer((req, res) => {
  let body = "";
  req.setEncoding("utf8");
  req.on("data", (chunk) => { body += chunk; });
  req.on("end", () => {
    const input = new URLSearchParams(body).get("inputText") || "";
    const forms = input.split(/\r?\n/)
      .filter((line) => line !== "")
      .map((line) => hyphenateSync(line, { hyphenChar: "-" }));
    res.writeHead(200, { "Content-Type": "text/html; charset=utf-8" });
    res.end("<html><body><form method=\"post\">\n"
      + "<textarea cols=\"48\" rows=\"10\" id=\"inputText\" name=\"inputText\">"
      + forms.join("\r\n")
      + "</textarea>\n</form></body></html>\n");
  });
}).listen(PORT, "127.0.0.1", () => {
  console.log(`syllable-service stub listening on 127.0.0.1:${PORT}`);
});
