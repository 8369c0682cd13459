document.getElementById("app").dataset.version = document.querySelector("meta[name=ui-version]").content;
