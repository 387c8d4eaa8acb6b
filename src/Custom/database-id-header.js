// Injected into the Swagger UI (SwaggerConfig.cs): a field for the database id, sent as the "database-id" header
// (IdentityBasicAuthenticationAttribute.DatabaseIdHeader) on every request the UI makes. The id is kept in the
// browser's localStorage; an empty field sends no header, so the first database of the login is used.
(function () {
    var header = "database-id";

    var box = document.createElement("div");
    box.style.cssText = "position:fixed;top:8px;right:12px;z-index:1000;font:14px sans-serif;color:#fff;background:#1b1b1b;padding:6px 10px;border-radius:4px";
    var label = document.createElement("label");
    label.textContent = "Database id: ";
    var input = document.createElement("input");
    input.id = "database-id";
    input.size = 6;
    input.value = localStorage.getItem(header) || "";
    input.addEventListener("input", function () { localStorage.setItem(header, input.value.trim()); });
    label.appendChild(input);
    box.appendChild(label);
    document.body.appendChild(box);

    window.addEventListener("load", function () {
        var configs = window.ui.getConfigs();
        var next = configs.requestInterceptor || function (request) { return request; };
        configs.requestInterceptor = function (request) {
            var id = input.value.trim();
            if (id) { request.headers[header] = id; }
            return next(request);
        };
    });
})();
