#!/usr/bin/env python3
"""Stand-in for the PAAS server (the document-management workflow service at BaseRepository's PAAS API URL, set by
WFApiUrl in src/Web.config) that the DMS jobs post to: only the two calls the site's repositories make.

  POST /api/v1/{domain}/process/documentCreateNew/wait?DocumentType=&documentSubject=&ClassificationId=
       runs the documentCreateNew process: creates a document, answers {DocumentKey, WorkflowInstanceKeys, TaskInstanceKeys}
  POST /api/v1/{domain}/attachmentCreateNew?DocumentKey=&attachmentFileName=&FileAttached=   body: the file's bytes
       stores the file in the document's package, answers {PackageId, PackageGuid, AttachmentId, AttachmentGuid};
       a document that does not exist answers 404 {error}

Each call needs Basic credentials (recorded with what it creates). Everything is kept under DATA_DIR:
DATA_DIR/{domain}/keys.json (the last key of each kind), DATA_DIR/{domain}/{DocumentKey}/document.json and
DATA_DIR/{domain}/{DocumentKey}/{AttachmentId}/{attachmentFileName} (the bytes as sent).
Usage: paas.py DATA_DIR [PORT]   (listens on 127.0.0.1, port 8091 by default)
"""
import base64, json, os, re, sys, threading, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

DATA = sys.argv[1]
lock = threading.Lock()


def next_key(domain, kind):
    path = os.path.join(DATA, domain, "keys.json")
    keys = json.load(open(path)) if os.path.exists(path) else {}
    keys[kind] = keys.get(kind, 0) + 1
    json.dump(keys, open(path, "w"))
    return keys[kind]


class Paas(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keeps the connection open for the next call, as the site's HttpClient expects

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        url = urlsplit(self.path)
        query = dict(parse_qsl(url.query, keep_blank_values=True))
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        auth = self.headers.get("Authorization") or ""
        if not auth.startswith("Basic "):
            return self.answer(401, {"error": "Authorization required"})
        user = base64.b64decode(auth[6:]).decode("utf-8", "replace").split(":")[0]
        m = re.fullmatch(r"/api/v1/([^/]+)/(process/documentCreateNew/wait|attachmentCreateNew)", url.path)
        if not m:
            return self.answer(404, {"error": "No such call: " + url.path})
        domain = m.group(1)
        with lock:
            os.makedirs(os.path.join(DATA, domain), exist_ok=True)
            if m.group(2) == "attachmentCreateNew":
                return self.attachment(domain, user, query, body)
            key = next_key(domain, "document")
            document = dict(query, DocumentKey=key, user=user,
                            WorkflowInstanceKeys=str(next_key(domain, "workflow")), TaskInstanceKeys=str(next_key(domain, "task")))
            os.makedirs(os.path.join(DATA, domain, str(key)))
            json.dump(document, open(os.path.join(DATA, domain, str(key), "document.json"), "w"))
            self.answer(200, {k: document[k] for k in ("DocumentKey", "WorkflowInstanceKeys", "TaskInstanceKeys")})

    def attachment(self, domain, user, query, body):
        folder = os.path.join(DATA, domain, query.get("DocumentKey", ""))
        if not query.get("DocumentKey", "").isdigit() or not os.path.isdir(folder):
            return self.answer(404, {"error": "Document %s does not exist" % query.get("DocumentKey")})
        path = os.path.join(folder, "document.json")
        document = json.load(open(path))
        if "PackageId" not in document:  # the document's package is made with its first attachment
            document.update(PackageId=next_key(domain, "package"), PackageGuid=str(uuid.uuid4()))
        attachment = {"AttachmentId": next_key(domain, "attachment"), "AttachmentGuid": str(uuid.uuid4()),
                      "attachmentFileName": query.get("attachmentFileName"), "user": user}
        document.setdefault("attachments", []).append(attachment)
        name = os.path.basename(query.get("attachmentFileName") or "") or "attachment"
        os.makedirs(os.path.join(folder, str(attachment["AttachmentId"])))
        open(os.path.join(folder, str(attachment["AttachmentId"]), name), "wb").write(body)
        json.dump(document, open(path, "w"))
        self.answer(200, {"PackageId": document["PackageId"], "PackageGuid": document["PackageGuid"],
                          "AttachmentId": attachment["AttachmentId"], "AttachmentGuid": attachment["AttachmentGuid"]})


if __name__ == "__main__":
    os.makedirs(DATA, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8091), Paas)
    print("PAAS stand-in listening on 127.0.0.1:%d, data in %s" % (server.server_port, DATA), flush=True)
    server.serve_forever()
