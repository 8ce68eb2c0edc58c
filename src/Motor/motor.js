/* Shared script of the program's pages (plain ES5 for the WebBrowser control). The host and the
   page talk through hidden divs, direct children of <body>, that hold "-" while empty: the host
   fills its divs and the page reads them with textContent; the page writes one action at a time
   into DVOPERACIONES, while it reads "-", and the host sets it back to "-" once taken. */
var Motor = (function () {
    var COMODIN = '-';
    var OPERACIONES = 'DVOPERACIONES';
    var ALERTA = 'DVALERTA';
    var cola = [];
    var vigilancias = [];
    var motor = {
        /* The main window answers an alert with OPERALERTERROR; the dialogs do not. */
        principal: true
    };

    function div(id) {
        return document.getElementById(id);
    }

    /* The text the host wrote into a div, or null while it holds the placeholder. */
    motor.leer = function (id) {
        var elemento = div(id);
        var texto = elemento ? elemento.textContent : null;
        return texto === null || texto === COMODIN || texto === '' ? null : texto;
    };

    motor.limpiar = function (id) {
        div(id).innerHTML = COMODIN;
    };

    motor.escribir = function (id, texto) {
        div(id).textContent = texto;
    };

    /* Queues an action for the host. &, < and > travel escaped, since the host reads innerHTML. */
    motor.publicar = function (operacion, parametros) {
        cola.push(JSON.stringify({ operacion: operacion, parametros: parametros || {} })
            .replace(/&/g, '\\u0026').replace(/</g, '\\u003c').replace(/>/g, '\\u003e'));
        enviar();
    };

    function enviar() {
        var elemento = div(OPERACIONES);
        if (cola.length > 0 && elemento.innerHTML === COMODIN) {
            elemento.innerHTML = cola.shift();
        }
    }

    /* Calls fn once, with the div's text, when the host has filled it. */
    motor.esperar = function (id, fn) {
        vigilancias.push({ id: id, fn: fn, unaVez: true, ultimo: null });
        revisar();
    };

    /* Calls fn each time the host writes something new into the div. */
    motor.observar = function (id, fn) {
        vigilancias.push({ id: id, fn: fn, unaVez: false, ultimo: null });
        revisar();
    };

    function revisar() {
        var pendientes = vigilancias.slice(0);
        var i, vigilancia, texto, alerta;
        for (i = 0; i < pendientes.length; i++) {
            vigilancia = pendientes[i];
            texto = motor.leer(vigilancia.id);
            if (texto !== null && texto !== vigilancia.ultimo) {
                if (vigilancia.unaVez) {
                    vigilancias.splice(vigilancias.indexOf(vigilancia), 1);
                }
                vigilancia.fn(texto);
            }
            vigilancia.ultimo = texto;
        }
        texto = motor.leer(ALERTA);
        if (texto !== null) {
            try {
                alerta = JSON.parse(texto);
            } catch (e) {
                alerta = { Origen: '', Mensaje: texto };
            }
            window.alert(alerta.Mensaje);
            motor.limpiar(ALERTA);
            if (motor.principal) {
                motor.publicar('OPERALERTERROR', { origen: alerta.Origen });
            }
        }
        enviar();
    }

    /* Base64 of UTF-8 text, both ways. */
    motor.decodificar = function (texto) {
        return decodeURIComponent(escape(window.atob(texto)));
    };

    motor.codificar = function (texto) {
        return window.btoa(unescape(encodeURIComponent(texto)));
    };

    motor.escaparXml = function (texto) {
        return String(texto).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    };

    /* A local path (backslashes possible) as a file URL; a URL is kept as it is. */
    motor.urlArchivo = function (ruta) {
        if (/^[a-z]+:\/\//i.test(ruta)) {
            return ruta;
        }
        ruta = ruta.replace(/\\/g, '/');
        return 'file://' + (ruta.charAt(0) === '/' ? '' : '/') + encodeURI(ruta);
    };

    motor.crear = function (etiqueta, padre, texto) {
        var elemento = document.createElement(etiqueta);
        if (texto !== undefined) {
            elemento.textContent = texto;
        }
        padre.appendChild(elemento);
        return elemento;
    };

    motor.boton = function (padre, texto, accion) {
        var boton = motor.crear('button', padre, texto);
        boton.type = 'button';
        boton.onclick = accion;
        return boton;
    };

    /* Fills a list from a catalog [{Id, Descripcion}], keeping the chosen value. */
    motor.llenarLista = function (lista, catalogo, conVacio) {
        var valor = lista.value;
        var i;
        lista.options.length = 0;
        if (conVacio) {
            lista.options.add(new Option('Seleccione', ''));
        }
        for (i = 0; i < catalogo.length; i++) {
            lista.options.add(new Option(catalogo[i].Descripcion, catalogo[i].Id));
        }
        if (valor) {
            motor.elegir(lista, valor);
        }
    };

    /* Chooses a value in a list, adding it when the list does not hold it yet. */
    motor.elegir = function (lista, valor) {
        var i;
        for (i = 0; i < lista.options.length; i++) {
            if (lista.options[i].value === valor) {
                lista.selectedIndex = i;
                return;
            }
        }
        lista.options.add(new Option(valor, valor));
        lista.selectedIndex = lista.options.length - 1;
    };

    motor.textoElegido = function (lista) {
        return lista.selectedIndex >= 0 ? lista.options[lista.selectedIndex].text : '';
    };

    /* The taxpayer line every screen shows, from DVINFOCONTRIBUYENTE. */
    motor.mostrarContribuyente = function (id) {
        motor.esperar('DVINFOCONTRIBUYENTE', function (texto) {
            var datos = JSON.parse(texto);
            document.getElementById(id).textContent = [datos.rfc, datos.nombre, datos.ejercicio, datos.tipodeclaraciontexto]
                .filter(function (parte) { return parte; }).join(' - ');
        });
    };

    window.setInterval(revisar, 200);
    return motor;
}());
